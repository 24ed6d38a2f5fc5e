/*
 * Builds a mailto link and hands it to the platform through Application.OpenURL, so a mail app can
 * open with recipient, subject and body filled in. Send reads the three inspector fields, and the
 * body comes from GetBody, which formats message with the current time and then appends a fixed
 * report of SystemInfo values. Subject and body are percent-encoded before they go into the query
 * string, while the recipient is inserted as typed.
 */
using UnityEngine;
using System.Text;

namespace AlvoVel
{
	[Description("Send()메서드를 사용하여 이메일을 보냅니다.")]
	public class SendEmail : MonoBehaviour
	{
        [Tooltip("받는사람 이메일")]
        public string to = "";
        [Tooltip("{0}은 어플 이름을 가리킵니다.")]
        public string subject = "{0}";
        [Tooltip("{0}은 시간을 가리킵니다.")]
        [Multiline(10)]
        public string message = "{0}";

        /// <summary>
        /// The link is rebuilt on every call, so changes to the fields take effect at the next
        /// Send.
        /// </summary>
        public void Send()
		{
			// EscapeDataString turns characters such as spaces, &, ? and = into percent escapes,
			// so the subject cannot end its parameter early or be read as another query parameter.
			string encodedSubject = System.Uri.EscapeDataString( subject.ToFormat(Application.identifier) );
            string encodedBody = System.Uri.EscapeDataString(GetBody());
            Application.OpenURL("mailto:{0}?subject={1}&body={2}".ToFormat(to, encodedSubject, encodedBody) );
		}

        string GetBody()
		{
			StringBuilder sb = new StringBuilder();
            // DateTime.Now is local time, formatted by the current culture unless message gives
            // its own format such as {0:yyyy-MM-dd}.
            sb.AppendFormat(message, System.DateTime.Now);
			// Two line breaks leave a blank line between the user's text and the device report.
			sb.Append("\r\n");
            sb.Append("\r\n");

			// Each following line is one "name: value" pair ended by CRLF, and the values use
			// their default ToString, so enums appear by member name and booleans as True or
			// False.
			sb.AppendFormat("supports3DTextures: {0}\r\n", SystemInfo.supports3DTextures);
			sb.AppendFormat("deviceUniqueIdentifier: {0}\r\n", SystemInfo.deviceUniqueIdentifier);
			sb.AppendFormat("deviceName: {0}\r\n", SystemInfo.deviceName);
			sb.AppendFormat("deviceModel: {0}\r\n", SystemInfo.deviceModel);
			sb.AppendFormat("deviceType: {0}\r\n", SystemInfo.deviceType);
			sb.AppendFormat("operatingSystem: {0}\r\n", SystemInfo.operatingSystem);
			sb.AppendFormat("batteryLevel: {0}\r\n", SystemInfo.batteryLevel);
			sb.AppendFormat("batteryStatus: {0}\r\n", SystemInfo.batteryStatus);
			sb.AppendFormat("systemMemorySize: {0}\r\n", SystemInfo.systemMemorySize);
			sb.AppendFormat("usesReversedZBuffer: {0}\r\n", SystemInfo.usesReversedZBuffer);
			sb.AppendFormat("maxTextureSize: {0}\r\n", SystemInfo.maxTextureSize);
			sb.AppendFormat("maxCubemapSize: {0}\r\n", SystemInfo.maxCubemapSize);
			sb.AppendFormat("processorType: {0}\r\n", SystemInfo.processorType);
			sb.AppendFormat("processorFrequency: {0}\r\n", SystemInfo.processorFrequency);
			sb.AppendFormat("processorCount: {0}\r\n", SystemInfo.processorCount);
			sb.AppendFormat("graphicsMemorySize: {0}\r\n", SystemInfo.graphicsMemorySize);
			sb.AppendFormat("graphicsDeviceVendor: {0}\r\n", SystemInfo.graphicsDeviceVendor);
			sb.AppendFormat("graphicsDeviceName: {0}\r\n", SystemInfo.graphicsDeviceName);
			sb.AppendFormat("graphicsDeviceVendorID: {0}\r\n", SystemInfo.graphicsDeviceVendorID);
			sb.AppendFormat("graphicsUVStartsAtTop: {0}\r\n", SystemInfo.graphicsUVStartsAtTop);
			sb.AppendFormat("graphicsDeviceVersion: {0}\r\n", SystemInfo.graphicsDeviceVersion);
			sb.AppendFormat("graphicsShaderLevel: {0}\r\n", SystemInfo.graphicsShaderLevel);
			sb.AppendFormat("graphicsDeviceID: {0}\r\n", SystemInfo.graphicsDeviceID);
			sb.AppendFormat("graphicsMultiThreaded: {0}\r\n", SystemInfo.graphicsMultiThreaded);
			sb.AppendFormat("copyTextureSupport: {0}\r\n", SystemInfo.copyTextureSupport);
			sb.AppendFormat("npotSupport: {0}\r\n", SystemInfo.npotSupport);
			sb.AppendFormat("supports2DArrayTextures: {0}\r\n", SystemInfo.supports2DArrayTextures);
			sb.AppendFormat("supports3DRenderTextures: {0}\r\n", SystemInfo.supports3DRenderTextures);
			sb.AppendFormat("supportsCubemapArrayTextures: {0}\r\n", SystemInfo.supportsCubemapArrayTextures);
			sb.AppendFormat("supportsComputeShaders: {0}\r\n", SystemInfo.supportsComputeShaders);
			sb.AppendFormat("supportsInstancing: {0}\r\n", SystemInfo.supportsInstancing);
			sb.AppendFormat("supportsSparseTextures: {0}\r\n", SystemInfo.supportsSparseTextures);
			sb.AppendFormat("supportedRenderTargetCount: {0}\r\n", SystemInfo.supportedRenderTargetCount);
			sb.AppendFormat("supportsMultisampledTextures: {0}\r\n", SystemInfo.supportsMultisampledTextures);
			sb.AppendFormat("supportsTextureWrapMirrorOnce: {0}\r\n", SystemInfo.supportsTextureWrapMirrorOnce);
			sb.AppendFormat("supportsAccelerometer: {0}\r\n", SystemInfo.supportsAccelerometer);
			sb.AppendFormat("supportsGyroscope: {0}\r\n", SystemInfo.supportsGyroscope);
            sb.AppendFormat("supportsLocationService: {0}\r\n", SystemInfo.supportsLocationService);
			sb.AppendFormat("supportsVibration: {0}\r\n", SystemInfo.supportsVibration);
			sb.AppendFormat("supportsAudio: {0}\r\n", SystemInfo.supportsAudio);
			sb.AppendFormat("supportsImageEffects: {0}\r\n", SystemInfo.supportsImageEffects);
			sb.AppendFormat("supportsRenderToCubemap: {0}\r\n", SystemInfo.supportsRenderToCubemap);
            sb.AppendFormat("supportsMotionVectors: {0}\r\n", SystemInfo.supportsMotionVectors);
            sb.AppendFormat("supportsAsyncCompute: {0}\r\n", SystemInfo.supportsAsyncCompute);
            sb.AppendFormat("supportsShadows: {0}\r\n", SystemInfo.supportsShadows);
            sb.AppendFormat("supportsRawShadowDepthSampling: {0}\r\n", SystemInfo.supportsRawShadowDepthSampling);
            // The label reads supportsGPUFence, but the value comes from
            // SystemInfo.supportsGraphicsFence.
            sb.AppendFormat("supportsGPUFence: {0}\r\n", SystemInfo.supportsGraphicsFence);

            return sb.ToString();
		}
	}
}
