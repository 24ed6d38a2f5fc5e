// Stand-in for UnityEngine.SystemInfo: a headless desktop player with no graphics device.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum BatteryStatus { Unknown = 0, Charging = 1, Discharging = 2, NotCharging = 3, Full = 4 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum NPOTSupport { None = 0, Restricted = 1, Full = 2 }
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }

    public static class SystemInfo
    {
        static readonly string s_DeviceId = BitConverter.ToString(System.Security.Cryptography.SHA1.Create()
            .ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").ToLowerInvariant();

        public static float batteryLevel => -1f;
        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
        public static CopyTextureSupport copyTextureSupport => CopyTextureSupport.None;
        public static string deviceModel => "Seltevel Player";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceUniqueIdentifier => s_DeviceId;
        public static int graphicsDeviceID => 0;
        public static string graphicsDeviceName => "Null Device";
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static string graphicsDeviceVendor => "";
        public static int graphicsDeviceVendorID => 0;
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsMemorySize => 0;
        public static bool graphicsMultiThreaded => false;
        public static int graphicsShaderLevel => 50;
        public static bool graphicsUVStartsAtTop => false;
        public static bool hasDynamicUniformArrayIndexingInFragmentShaders => false;
        public static bool hasHiddenSurfaceRemovalOnGPU => false;
        public static bool hasMipMaxLevel => false;
        public static int maxComputeBufferInputsCompute => 0;
        public static int maxComputeBufferInputsDomain => 0;
        public static int maxComputeBufferInputsFragment => 0;
        public static int maxComputeBufferInputsGeometry => 0;
        public static int maxComputeBufferInputsHull => 0;
        public static int maxComputeBufferInputsVertex => 0;
        public static int maxComputeWorkGroupSize => 0;
        public static int maxComputeWorkGroupSizeX => 0;
        public static int maxComputeWorkGroupSizeY => 0;
        public static int maxComputeWorkGroupSizeZ => 0;
        public static int maxCubemapSize => 16384;
        public static int maxTextureSize => 16384;
        public static int minConstantBufferOffsetAlignment => 0;
        public static NPOTSupport npotSupport => NPOTSupport.Full;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        /// <summary>
        /// macOS falls through to Other here, unlike Unity, which reports MacOSX there.
        /// </summary>
        public static OperatingSystemFamily operatingSystemFamily => RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? OperatingSystemFamily.Linux : RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OperatingSystemFamily.Windows : OperatingSystemFamily.Other;
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Always 0 here, unlike Unity, which reports the processor's frequency in MHz where the
        /// system gives it.
        /// </summary>
        public static int processorFrequency => 0;
        /// <summary>
        /// The process architecture's enum name, unlike Unity, which gives the processor's own
        /// name.
        /// </summary>
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static RenderingThreadingMode renderingThreadingMode => RenderingThreadingMode.Direct;
        public static int supportedRandomWriteTargetCount => 0;
        public static int supportedRenderTargetCount => 8;
        public static bool supports2DArrayTextures => false;
        public static bool supports32bitsIndexBuffer => false;
        public static bool supports3DRenderTextures => false;
        public static bool supports3DTextures => false;
        public static bool supportsAccelerometer => false;
        public static bool supportsAsyncCompute => false;
        public static bool supportsAsyncGPUReadback => false;
        public static bool supportsAudio => false;
        public static bool supportsComputeShaders => false;
        public static bool supportsCubemapArrayTextures => false;
        public static bool supportsGeometryShaders => false;
        public static bool supportsGraphicsFence => false;
        public static bool supportsGyroscope => false;
        public static bool supportsHardwareQuadTopology => false;
        public static bool supportsImageEffects => false;
        public static bool supportsInstancing => false;
        public static bool supportsLocationService => false;
        public static bool supportsMipStreaming => false;
        public static bool supportsMotionVectors => false;
        public static bool supportsMultisampleAutoResolve => false;
        public static bool supportsMultisampledTextures => false;
        public static bool supportsRawShadowDepthSampling => false;
        public static bool supportsRayTracing => false;
        public static bool supportsRenderToCubemap => false;
        public static bool supportsSeparatedRenderTargetsBlend => false;
        public static bool supportsSetConstantBuffer => false;
        public static bool supportsShadows => false;
        public static bool supportsSparseTextures => false;
        public static bool supportsTessellationShaders => false;
        public static bool supportsTextureWrapMirrorOnce => false;
        public static bool supportsVibration => false;
        /// <summary>
        /// Always 0 here, unlike Unity, which reports the amount of system memory in megabytes.
        /// </summary>
        public static int systemMemorySize => 0;
        public static bool usesLoadStoreActions => false;
        public static bool usesReversedZBuffer => false;
    }
}

namespace UnityEngine.Rendering
{
    [Flags]
    public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }
    public enum RenderingThreadingMode { Direct = 0, SingleThreaded = 1, MultiThreaded = 2 }
}
