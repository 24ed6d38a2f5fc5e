/*
 * Keeps a device session with a remote API. Run loops until the app or the controller is disposed,
 * calling Begin until it succeeds and then UpdateAsync on a timer; it returns to Begin when an
 * update reports NotFound. Begin gathers OS, device, GPU and feature data from Unity's SystemInfo
 * into the meta dictionaries, posts them as JSON form fields with app and device ids, and stores
 * the interval and device id the server returns. UpdateAsync sends a PATCH heartbeat, and Event
 * sends a PUT with a category, action, name and optional value. LastInitTime and LastUpdateTime
 * record the latest successful Begin and update.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LitJson;
using MINEZA.Utils;

namespace MINEZA
{
    [Controller("Session")]
    public class RSessionController : BaseController
    {
        #region Property

        /// <summary>
        /// Begin uses this when it gets no deviceId argument, and overwrites it, along with the
        /// value persisted in Configs, when the server returns an id.
        /// </summary>
        public string DeviceId { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public DateTime LastInitTime { get; set; }

        /// <summary>
        /// A DateTime that was never set has zero ticks, so these turn true only after a successful
        /// Begin or update.
        /// </summary>
        public bool IsInitialized => LastInitTime.Ticks != 0;
        public bool IsUpdated => LastUpdateTime.Ticks != 0;

        /// <summary>
        /// When Begin gets no matching argument it writes into these same dictionary instances, so
        /// keys such as version, proc and gpu stay here between calls.
        /// </summary>
        public Dictionary<string, object> AppMeta { get; set; } = new Dictionary<string, object>();
        public Dictionary<string, object> MetaData { get; set; } = new Dictionary<string, object>();
        public Dictionary<string, object> OsMeta { get; set; } = new Dictionary<string, object>();
        public Dictionary<string, object> DeviceMeta { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Seconds between heartbeats in Run, counted as one-second delays; Begin replaces it with
        /// the server's interval. With the default 60, updates come about 61 seconds apart because
        /// Run adds one more second on each pass.
        /// </summary>
        public int UpdateInterval { get; set; } = 60;

        #endregion
        #region Construct

        public RSessionController(RApp app) : base(app)
        {
        }

        #endregion
        #region Run

        public override void SaveCache()
        {
        }

        public override void LoadCache()
        {
        }

        public override void ClearCache()
        {
        }

        public async Task Run()
        {
            var init = false;

            while (!App.IsDisposed && !IsDisposed)
            {
                if (!init)
                {
                    // The response converts to bool. A failed Begin leaves init false, so Begin is
                    // retried after the one-second delay below.
                    init = await Begin();
                }
                else
                {
                    var response = await UpdateAsync();
                    // NotFound sends the next pass back to Begin so the session is set up again;
                    // any other status, failing or not, just waits for the interval.
                    if (response.Status == ResultStatus.NotFound)
                    {
                        init = false;
                    }
                    else
                    {
                        // Waits in one-second steps, so disposal is not noticed until the wait
                        // ends. A zero or negative interval skips this and leaves only the
                        // one-second wait below.
                        for (int i = 0; i < UpdateInterval; i++)
                        {
                            await Task.Delay(1000);
                        }
                    }
                }

                // Runs on every pass, so repeated failures are retried once a second rather than
                // in a tight loop.
                await Task.Delay(1000);
            }
        }

        #endregion
        #region Begin

        public async Task<MinezaResponse> Begin(Dictionary<string, object> appMeta = null,
            Dictionary<string, object> metaData = null,
            Dictionary<string, object> osMeta = null,
            Dictionary<string, object> deviceMeta = null,
            string deviceId = null)
        {
            // The device id comes from the argument, else the DeviceId property, else the value a
            // prior successful Begin stored in Configs. It may still be null, and then no did
            // field is sent.
            if (deviceId == null)
            {
                deviceId = DeviceId ?? Configs.GetString("deviceId");
            }

            if (appMeta == null) appMeta = AppMeta;
            if (metaData == null) metaData = MetaData;
            if (osMeta == null) osMeta = OsMeta;
            if (deviceMeta == null) deviceMeta = DeviceMeta;

            // Set before the main-thread switch; version is then overwritten with Unity's OS
            // string, while x64 keeps the Environment value.
            osMeta["version"] = Environment.OSVersion.VersionString;
            osMeta["x64"] = Environment.Is64BitOperatingSystem;

            // The UnityEngine.SystemInfo reads below all happen after this switch to the main
            // thread.
            await TaskHelper.YieldMainThread();

            osMeta["version"] = UnityEngine.SystemInfo.operatingSystem;

            // Each group is replaced as a new dictionary on every call, so keys from an earlier
            // call do not linger inside a group.
            deviceMeta["proc"] = new Dictionary<string, object>
            {
                {"count", UnityEngine.SystemInfo.processorCount},
                {"freq", UnityEngine.SystemInfo.processorFrequency},
                {"type", UnityEngine.SystemInfo.processorType},
                {"x64", Environment.Is64BitProcess},
            };

            deviceMeta["model"] = new Dictionary<string, object>
            {
                {"name", UnityEngine.SystemInfo.deviceModel},
            };

            deviceMeta["user"] = new Dictionary<string, object>
            {
                {"name", UnityEngine.SystemInfo.deviceName},
            };

            deviceMeta["machine"] = new Dictionary<string, object>
            {
                {"name", UnityEngine.SystemInfo.deviceUniqueIdentifier},
                {"type", UnityEngine.SystemInfo.deviceType},
            };

            deviceMeta["bat"] = new Dictionary<string, object>
            {
                {"status", UnityEngine.SystemInfo.batteryStatus},
                {"level", UnityEngine.SystemInfo.batteryLevel},
            };

            deviceMeta["gpu"] = new Dictionary<string, object>
            {
                {"name", UnityEngine.SystemInfo.graphicsDeviceName},
                {"memory", UnityEngine.SystemInfo.graphicsMemorySize},
                {"shaderlevel", UnityEngine.SystemInfo.graphicsShaderLevel},
                {"version", UnityEngine.SystemInfo.graphicsDeviceVersion},
                {"type", UnityEngine.SystemInfo.graphicsDeviceType},
                {"id", UnityEngine.SystemInfo.graphicsDeviceID},
                {"vendor", UnityEngine.SystemInfo.graphicsDeviceVendor},
                {"vendorId", UnityEngine.SystemInfo.graphicsDeviceVendorID},
                {"maxComputeBufferInputsVertex", UnityEngine.SystemInfo.maxComputeBufferInputsVertex},
                {"maxCubemapSize", UnityEngine.SystemInfo.maxCubemapSize},
                {"maxTextureSize", UnityEngine.SystemInfo.maxTextureSize},
                {"supportsTextureWrapMirrorOnce", UnityEngine.SystemInfo.supportsTextureWrapMirrorOnce},
                {"supportsMultisampledTextures", UnityEngine.SystemInfo.supportsMultisampledTextures},
                {"supportedRandomWriteTargetCount", UnityEngine.SystemInfo.supportedRandomWriteTargetCount},
                {"supportedRenderTargetCount", UnityEngine.SystemInfo.supportedRenderTargetCount},
                {"maxComBufInputFrag", UnityEngine.SystemInfo.maxComputeBufferInputsFragment},
                {"maxComBufInputGeo", UnityEngine.SystemInfo.maxComputeBufferInputsGeometry},
                {"maxComBufInputDomain", UnityEngine.SystemInfo.maxComputeBufferInputsDomain},
                {"maxComBufInputHull", UnityEngine.SystemInfo.maxComputeBufferInputsHull},
                {"maxComWorkSizeZ", UnityEngine.SystemInfo.maxComputeWorkGroupSizeZ},
                {"maxComWorkSizeY", UnityEngine.SystemInfo.maxComputeWorkGroupSizeY},
                {"maxComWorkSizeX", UnityEngine.SystemInfo.maxComputeWorkGroupSizeX},
                {"maxComWorkSize", UnityEngine.SystemInfo.maxComputeWorkGroupSize},
                {"maxComBufInputCom", UnityEngine.SystemInfo.maxComputeBufferInputsCompute},
                {"rednerThreadMode", UnityEngine.SystemInfo.renderingThreadingMode},
            };

            // Only features that hold are listed by name, so an empty list means none of these
            // flags were true.
            var supportList = new List<string>();
            if (UnityEngine.SystemInfo.usesReversedZBuffer) supportList.Add("ReversedZBuf");
            if (UnityEngine.SystemInfo.supportsMultisampleAutoResolve) supportList.Add("MultisampleAutoResolve");
            if (UnityEngine.SystemInfo.supportsSeparatedRenderTargetsBlend) supportList.Add("SeparatedRenderTargetsBlend");
            if (UnityEngine.SystemInfo.supportsSparseTextures) supportList.Add("SparseTexs");
            if (UnityEngine.SystemInfo.supports32bitsIndexBuffer) supportList.Add("32bitsIndexBuf");
            if (UnityEngine.SystemInfo.supportsHardwareQuadTopology) supportList.Add("HardwareQuadTopology");
            if (UnityEngine.SystemInfo.supportsInstancing) supportList.Add("Instancing");
            if (UnityEngine.SystemInfo.supportsTessellationShaders) supportList.Add("TessellationShaders");
            if (UnityEngine.SystemInfo.supportsGeometryShaders) supportList.Add("GeometryShaders");
            if (UnityEngine.SystemInfo.supportsComputeShaders) supportList.Add("ComputeShaders");
            if (UnityEngine.SystemInfo.usesLoadStoreActions) supportList.Add("LoadStoreActions");
            if (UnityEngine.SystemInfo.supportsMipStreaming) supportList.Add("MipStreaming");
            if (UnityEngine.SystemInfo.hasMipMaxLevel) supportList.Add("MipMaxLevel");
            if (UnityEngine.SystemInfo.supportsSetConstantBuffer) supportList.Add("SetConstBuf");
            if (UnityEngine.SystemInfo.supportsRayTracing) supportList.Add("RayTracing");
            if (UnityEngine.SystemInfo.supportsAsyncGPUReadback) supportList.Add("AsyncGPUReadback");
            if (UnityEngine.SystemInfo.supportsGraphicsFence) supportList.Add("GraphicsFence");
            if (UnityEngine.SystemInfo.supportsAsyncCompute) supportList.Add("AsyncCompute");
            if (UnityEngine.SystemInfo.supportsCubemapArrayTextures) supportList.Add("CubemapArrTexs");
            if (UnityEngine.SystemInfo.supports3DRenderTextures) supportList.Add("3DRenderTexs");
            if (UnityEngine.SystemInfo.supports2DArrayTextures) supportList.Add("2DArrTexs");
            if (UnityEngine.SystemInfo.supportsVibration) supportList.Add("Vibration");
            if (UnityEngine.SystemInfo.supportsGyroscope) supportList.Add("Gyro");
            if (UnityEngine.SystemInfo.supportsAccelerometer) supportList.Add("Accel");
            if (UnityEngine.SystemInfo.supportsAudio) supportList.Add("Audio");
            if (UnityEngine.SystemInfo.supportsLocationService) supportList.Add("LocService");
            if (UnityEngine.SystemInfo.supports3DTextures) supportList.Add("3DTexs");
            if (UnityEngine.SystemInfo.supportsMotionVectors) supportList.Add("MotionVects");
            if (UnityEngine.SystemInfo.supportsRawShadowDepthSampling) supportList.Add("RawShadowDepthSampling");
            if (UnityEngine.SystemInfo.hasDynamicUniformArrayIndexingInFragmentShaders) supportList.Add("DynamicUniformArrIndexingInFragmentShaders");
            if (UnityEngine.SystemInfo.hasHiddenSurfaceRemovalOnGPU) supportList.Add("HiddenSurfaceRemovalOnGPU");
            if (UnityEngine.SystemInfo.supportsShadows) supportList.Add("Shadows");
            if (UnityEngine.SystemInfo.graphicsUVStartsAtTop) supportList.Add("graphicsUVStartsAtTop");
            if (UnityEngine.SystemInfo.graphicsMultiThreaded) supportList.Add("graphicsMultiThreaded");
            // Enum values are appended by name, for example an npotSupport of Full becomes
            // NPOT.Full; a zero value adds nothing.
            if (UnityEngine.SystemInfo.npotSupport != 0) supportList.Add("NPOT." + UnityEngine.SystemInfo.npotSupport);
            if (UnityEngine.SystemInfo.copyTextureSupport != 0) supportList.Add("CopyTexture." + UnityEngine.SystemInfo.copyTextureSupport);

            deviceMeta["support"] = supportList;

            // Pooled form content. Each meta dictionary is serialized to JSON with LitJson and
            // added only when it has entries.
            var contents = FormPostContent.Take();
            contents.Add("sv", "0.3.2.3");
            contents.Add("aid", App.AppId);
            contents.Add("av", App.AppVersion);
            if (deviceId != null) contents.Add("did", deviceId);
            if (osMeta?.Count > 0) contents.Add("os", JsonMapper.ToJson(osMeta));
            if (deviceMeta?.Count > 0) contents.Add("dev", JsonMapper.ToJson(deviceMeta));
            if (appMeta?.Count > 0) contents.Add("app", JsonMapper.ToJson(appMeta));
            if (metaData?.Count > 0) contents.Add("meta", JsonMapper.ToJson(metaData));

            // Moves off the main thread before the network call.
            await TaskHelper.YieldMultithread();

            var result = await PostAsync(API_URI, contents);

            if (result)
            {
                // An interval from the server overrides UpdateInterval for the waits in Run.
                if (result.RawResult.TryGetInt("interval", out var interval))
                {
                    UpdateInterval = interval;
                }

                // A returned device id is kept in memory and in Configs, so later Begin calls
                // reuse it when no id is passed.
                if (result.RawResult.TryGetString("deviceId", out deviceId))
                {
                    DeviceId = deviceId;
                    Configs.SetString("deviceId", deviceId);
                }

                // Marks success for IsInitialized. A failed result changes neither the times nor
                // the interval nor the id, though the meta dictionaries above have already been
                // filled.
                LastInitTime = DateTime.Now;
            }

            return result;
        }

        #endregion

        #region Update

        public override async Task<MinezaResponse> UpdateAsync(bool force = false)
        {
            // PATCH with no body against the same endpoint. Only a successful response moves
            // LastUpdateTime; the force argument does not change the request.
            var response = await PatchAsync(API_URI);
            if (response) LastUpdateTime = DateTime.Now;
            return response;
        }
        
        #endregion
        #region Event

        public Task<MinezaResponse> Event(string category, string action, string name, string value = null)
        {
            // A null, empty or whitespace category, action or name returns a pooled BadRequest
            // response at once, and no request is sent.
            if (string.IsNullOrWhiteSpace(category))
                return Task.FromResult(MinezaResponsePool.Take(ResultStatus.BadRequest, "Category can not be null"));
            if (string.IsNullOrWhiteSpace(action))
                return Task.FromResult(MinezaResponsePool.Take(ResultStatus.BadRequest, "Action can not be null"));
            if (string.IsNullOrWhiteSpace(name))
                return Task.FromResult(MinezaResponsePool.Take(ResultStatus.BadRequest, "Name can not be null"));

            var contents = FormPostContent.Take();
            contents.Add("c", category);
            contents.Add("a", action);
            contents.Add("n", name);
            // Only null leaves out the v field; an empty string is still sent.
            if (value != null)
                contents.Add("v", value);
            // PUT to the same endpoint that Begin and UpdateAsync use, returning the request's
            // task without awaiting it.
            return PutAsync(API_URI, contents);
        }
        
        #endregion
    }
}
