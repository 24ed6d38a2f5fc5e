/*
 * Provides tagged, level-filtered logging for a Unity app and streams every log record to a remote
 * TCP collector. Each instance method checks the shared static threshold logType, raises
 * onLogging, optionally writes to the Unity console, and then passes the message to networkLog,
 * which appends it to a locked static queue. A background thread started by InitNetwork at
 * assembly load drains that queue in batches. It opens the socket lazily, sends a handshake, then
 * writes one binary record per item, and sends a keep-alive byte when idle. InitNetwork also
 * subscribes to Unity's threaded log event, so console output, RawLog included, is queued as well.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using System.Dynamic;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;

using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

/// <summary>
/// Logger.
/// </summary>
public class SLogger : ISLog {
	/// <summary>
	/// The message is a string on most paths, but Exception(tag, e) passes the Exception object
	/// itself.
	/// </summary>
	public delegate void LoggingDelegate(SLogType type, string tag, object message);

	/// <summary>
	/// This is one threshold for the whole process. A level passes only when logType is less than
	/// or equal to that level's SLogType value.
	/// </summary>
	static public SLogType logType = SLogType.Info;

	/// <summary>
	/// This is per instance and is raised before any output, so subscribers still see messages when
	/// the LOG_* symbols are not defined.
	/// </summary>
	public event LoggingDelegate onLogging;

	/// <summary>
	/// These static hooks are raised only from Error(tag, message) and Exception(tag, e), after the
	/// message has been queued.
	/// </summary>
	static public Action<string, string> onError;
	static public Action<string, Exception> onException;

	public Object context;

	/// <summary>
	/// The sender thread reads the host and port each time it connects, so a change takes effect on
	/// the next reconnect.
	/// </summary>
	static public string networkServerAddress = "log-collector.example";
	static public int networkServerPort = 5100;

	/// <summary>
	/// Holds one queued record. writeNetworkRun writes its fields in this order: time, pid, tid,
	/// type, tag, msg.
	/// </summary>
	private struct NetLogItem {
		public DateTime time;
		public int pid;
		public int tid;
		public string tag;
		public string msg;
		public char type;
	}

	/// <summary>
	/// This state is shared between the logging threads and the sender thread. The queue list also
	/// serves as the lock object.
	/// </summary>
	private static Thread networkLogThread = null;
	private static List<NetLogItem> networkLogQueue = new List<NetLogItem>();
	private static bool isRunNetworkLog = false;

	/// <summary>
	/// These identifiers are sent in every handshake. InitNetwork sets them once, before the sender
	/// thread starts.
	/// </summary>
	private static string networkUUID = null;
	private static string networkAppID = null;
	/// <summary>
	/// Turns off stack traces for plain Log messages for this one call, then restores the previous
	/// setting. Once InitNetwork has subscribed, the line is also queued as a 'D' record tagged
	/// Unity.
	/// </summary>
	public static void RawLog(string msg) {
		var oldType = Application.GetStackTraceLogType(LogType.Log);
		Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
		UnityEngine.Debug.Log(msg);
		Application.SetStackTraceLogType(LogType.Log, oldType);
	}
	/// <summary>
	/// Does the same as RawLog(msg), but prints "[tag] msg", for example "[Net] ready".
	/// </summary>
	public static void RawLog(string tag, string msg) {
		var oldType = Application.GetStackTraceLogType(LogType.Log);
		Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
		UnityEngine.Debug.LogFormat("[{0}] {1}", tag, msg);
		Application.SetStackTraceLogType(LogType.Log, oldType);
	}

	/// <summary>
	/// Each of these flags uses the same comparison as the level methods below, so callers can skip
	/// building expensive messages.
	/// </summary>
	public static bool IsDebug {
		get {
			return logType <= SLogType.Debug;
		}
	}

	public static bool IsDevelopment {
		get {
			return logType <= SLogType.Development;
		}
	}
	public static bool IsWarning {
		get {
			return logType <= SLogType.Warning;
		}
	}

	public static bool IsInfo
    {
		get
        {
			return logType <= SLogType.Info;
		}
	}

	/// <summary>
	/// Unity calls this automatically after assemblies load, before the first scene, so the queue
	/// and the sender exist before game code logs anything.
	/// </summary>
	[UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
	private static void InitNetwork() {
		UnityEngine.Debug.Log("InitNetwork Init");
		// The app id is taken from the first non-empty source: the application identifier, then
		// the file names of the entry, calling and executing assemblies, and finally "Unkown".
		networkAppID = Application.identifier;
		if (networkAppID.IsEmpty() && Assembly.GetEntryAssembly() != null) networkAppID = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location ?? "");
		if (networkAppID.IsEmpty() && Assembly.GetCallingAssembly() != null) networkAppID = Path.GetFileNameWithoutExtension(Assembly.GetCallingAssembly().Location ?? "");
		if (networkAppID.IsEmpty() && Assembly.GetExecutingAssembly() != null) networkAppID = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location ?? "");
		if (networkAppID.IsEmpty()) networkAppID = "Unkown";
		// Matches any character that is not a word character. For example, "Bob's Phone" becomes
		// "Bob_s_Phone".
		var regex = new System.Text.RegularExpressions.Regex("[^\\w\\d_]");
		// Joins the cleaned device name, device model and device identifier with dashes to form
		// the id that the collector receives.
		networkUUID = regex.Replace(UnityEngine.SystemInfo.deviceName, "_") +
			"-" + regex.Replace(UnityEngine.SystemInfo.deviceModel, "_") +
			"-" + regex.Replace(UnityEngine.SystemInfo.deviceUniqueIdentifier, "_");
		if (networkUUID.IsEmpty())
        {
			// If the fallback is used, a generated id is stored in PlayerPrefs so later runs reuse
			// the same value.
			networkUUID = UnityEngine.PlayerPrefs.GetString("slog.uuid", null);
			if (networkUUID.IsEmpty())
            {
				UnityEngine.PlayerPrefs.SetString("slog.uuid", networkUUID = "Unkown-" + Guid.NewGuid().ToString("N"));
				UnityEngine.PlayerPrefs.Save();
            }
        }
		UnityEngine.Debug.Log($"NetworkLogId {networkUUID}");
		// The flag must be true before the thread starts, or the sender loop would exit on its
		// first check.
		isRunNetworkLog = true;
		networkLogThread = new Thread(writeNetworkRun);
		networkLogThread.Name = "NetworkLogThread";
		networkLogThread.Start();
        // Quitting only clears the flag. The sender finishes its current pass and one-second
        // sleep, then closes the socket.
        AlvoVel.UnityApplicationCallback.onApplicationQuit += () =>
        {
			isRunNetworkLog = false;
        };
		// This threaded event can fire on any thread, which is why networkLog takes the queue
		// lock.
		Application.logMessageReceivedThreaded += OnLogCallback;
		// Environment
        try { networkLog('I', "Environment", "Is64BitProcess = " + Environment.Is64BitProcess.ToString()); } catch { }
        // Each property read has its own try, so a value that throws on a given platform drops
        // only its own entry. These entries are queued like any other message.
        try { networkLog('I', "Environment", "CurrentManagedThreadId = " + Environment.CurrentManagedThreadId.ToString()); } catch { }
        try { networkLog('I', "Environment", "CurrentDirectory = " + Environment.CurrentDirectory); } catch { }
        try { networkLog('I', "Environment", "CommandLine = " + Environment.CommandLine); } catch { }
        try { networkLog('I', "Environment", "MachineName = " + Environment.MachineName); } catch { }
        try { networkLog('I', "Environment", "NewLine = " + Environment.NewLine); } catch { }
        try { networkLog('I', "Environment", "OSVersion = " + Environment.OSVersion); } catch { }
        try { networkLog('I', "Environment", "ProcessorCount = " + Environment.ProcessorCount.ToString()); } catch { }
        try { networkLog('I', "Environment", "StackTrace = " + Environment.StackTrace); } catch { }
        try { networkLog('I', "Environment", "SystemDirectory = " + Environment.SystemDirectory); } catch { }
        try { networkLog('I', "Environment", "SystemPageSize = " + Environment.SystemPageSize.ToString()); } catch { }
        try { networkLog('I', "Environment", "TickCount = " + Environment.TickCount.ToString()); } catch { }
        try { networkLog('I', "Environment", "UserDomainName = " + Environment.UserDomainName); } catch { }
        try { networkLog('I', "Environment", "UserInteractive = " + Environment.UserInteractive.ToString()); } catch { }
        try { networkLog('I', "Environment", "UserName = " + Environment.UserName); } catch { }
        try { networkLog('I', "Environment", "Version = " + Environment.Version); } catch { }
        try { networkLog('I', "Environment", "WorkingSet = " + Environment.WorkingSet.ToString()); } catch { }
        try { networkLog('I', "Environment", "HasShutdownStarted = " + Environment.HasShutdownStarted.ToString()); } catch { }
        try { networkLog('I', "Environment", "Is64BitOperatingSystem = " + Environment.Is64BitOperatingSystem.ToString()); } catch { }

        //SystemInfo
        try { networkLog('I', "SystemInfo", "maxComputeBufferInputsVertex = " + SystemInfo.maxComputeBufferInputsVertex.ToString()); } catch { }
        // Uses the same pattern for graphics and device capabilities. Enum and numeric values are
        // sent as their ToString text.
        try { networkLog('I', "SystemInfo", "maxCubemapSize = " + SystemInfo.maxCubemapSize.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxTextureSize = " + SystemInfo.maxTextureSize.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "npotSupport = " + SystemInfo.npotSupport.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "usesReversedZBuffer = " + SystemInfo.usesReversedZBuffer.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsTextureWrapMirrorOnce = " + SystemInfo.supportsTextureWrapMirrorOnce.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsMultisampleAutoResolve = " + SystemInfo.supportsMultisampleAutoResolve.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsMultisampledTextures = " + SystemInfo.supportsMultisampledTextures.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportedRandomWriteTargetCount = " + SystemInfo.supportedRandomWriteTargetCount.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsSeparatedRenderTargetsBlend = " + SystemInfo.supportsSeparatedRenderTargetsBlend.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportedRenderTargetCount = " + SystemInfo.supportedRenderTargetCount.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsSparseTextures = " + SystemInfo.supportsSparseTextures.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supports32bitsIndexBuffer = " + SystemInfo.supports32bitsIndexBuffer.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsHardwareQuadTopology = " + SystemInfo.supportsHardwareQuadTopology.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsInstancing = " + SystemInfo.supportsInstancing.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsTessellationShaders = " + SystemInfo.supportsTessellationShaders.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsGeometryShaders = " + SystemInfo.supportsGeometryShaders.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsComputeShaders = " + SystemInfo.supportsComputeShaders.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxComputeBufferInputsFragment = " + SystemInfo.maxComputeBufferInputsFragment.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxComputeBufferInputsGeometry = " + SystemInfo.maxComputeBufferInputsGeometry.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxComputeBufferInputsDomain = " + SystemInfo.maxComputeBufferInputsDomain.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxComputeBufferInputsHull = " + SystemInfo.maxComputeBufferInputsHull.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "usesLoadStoreActions = " + SystemInfo.usesLoadStoreActions.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsMipStreaming = " + SystemInfo.supportsMipStreaming.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "hasMipMaxLevel = " + SystemInfo.hasMipMaxLevel.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "minConstantBufferOffsetAlignment = " + SystemInfo.minConstantBufferOffsetAlignment.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsSetConstantBuffer = " + SystemInfo.supportsSetConstantBuffer.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsRayTracing = " + SystemInfo.supportsRayTracing.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsAsyncGPUReadback = " + SystemInfo.supportsAsyncGPUReadback.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsGraphicsFence = " + SystemInfo.supportsGraphicsFence.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsAsyncCompute = " + SystemInfo.supportsAsyncCompute.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxComputeWorkGroupSizeZ = " + SystemInfo.maxComputeWorkGroupSizeZ.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxComputeWorkGroupSizeY = " + SystemInfo.maxComputeWorkGroupSizeY.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxComputeWorkGroupSizeX = " + SystemInfo.maxComputeWorkGroupSizeX.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxComputeWorkGroupSize = " + SystemInfo.maxComputeWorkGroupSize.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "maxComputeBufferInputsCompute = " + SystemInfo.maxComputeBufferInputsCompute.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "copyTextureSupport = " + SystemInfo.copyTextureSupport.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsCubemapArrayTextures = " + SystemInfo.supportsCubemapArrayTextures.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supports3DRenderTextures = " + SystemInfo.supports3DRenderTextures.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supports2DArrayTextures = " + SystemInfo.supports2DArrayTextures.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsVibration = " + SystemInfo.supportsVibration.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsGyroscope = " + SystemInfo.supportsGyroscope.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsAccelerometer = " + SystemInfo.supportsAccelerometer.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "deviceModel = " + SystemInfo.deviceModel); } catch { }
        try { networkLog('I', "SystemInfo", "deviceName = " + SystemInfo.deviceName); } catch { }
        try { networkLog('I', "SystemInfo", "deviceUniqueIdentifier = " + SystemInfo.deviceUniqueIdentifier); } catch { }
        try { networkLog('I', "SystemInfo", "systemMemorySize = " + SystemInfo.systemMemorySize.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "processorCount = " + SystemInfo.processorCount.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "processorFrequency = " + SystemInfo.processorFrequency.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "processorType = " + SystemInfo.processorType); } catch { }
        try { networkLog('I', "SystemInfo", "operatingSystemFamily = " + SystemInfo.operatingSystemFamily.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "operatingSystem = " + SystemInfo.operatingSystem); } catch { }
        try { networkLog('I', "SystemInfo", "batteryStatus = " + SystemInfo.batteryStatus.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "batteryLevel = " + SystemInfo.batteryLevel.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsAudio = " + SystemInfo.supportsAudio.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "deviceType = " + SystemInfo.deviceType.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsLocationService = " + SystemInfo.supportsLocationService.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsDeviceName = " + SystemInfo.graphicsDeviceName); } catch { }
        try { networkLog('I', "SystemInfo", "supports3DTextures = " + SystemInfo.supports3DTextures.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsMotionVectors = " + SystemInfo.supportsMotionVectors.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsRawShadowDepthSampling = " + SystemInfo.supportsRawShadowDepthSampling.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsMemorySize = " + SystemInfo.graphicsMemorySize.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "hasDynamicUniformArrayIndexingInFragmentShaders = " + SystemInfo.hasDynamicUniformArrayIndexingInFragmentShaders.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "hasHiddenSurfaceRemovalOnGPU = " + SystemInfo.hasHiddenSurfaceRemovalOnGPU.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "renderingThreadingMode = " + SystemInfo.renderingThreadingMode.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "supportsShadows = " + SystemInfo.supportsShadows.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsShaderLevel = " + SystemInfo.graphicsShaderLevel.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsDeviceVersion = " + SystemInfo.graphicsDeviceVersion); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsUVStartsAtTop = " + SystemInfo.graphicsUVStartsAtTop.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsDeviceType = " + SystemInfo.graphicsDeviceType.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsDeviceVendorID = " + SystemInfo.graphicsDeviceVendorID.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsDeviceID = " + SystemInfo.graphicsDeviceID.ToString()); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsDeviceVendor = " + SystemInfo.graphicsDeviceVendor); } catch { }
        try { networkLog('I', "SystemInfo", "graphicsMultiThreaded = " + SystemInfo.graphicsMultiThreaded.ToString()); } catch { }

    }

	/// <summary>
	/// Maps Unity log types onto record letters. Log becomes 'D' and Warning becomes 'W'. Every
	/// other type, such as Error, Assert and Exception, becomes 'E', with the stack trace appended
	/// after a CRLF.
	/// </summary>
	private static void OnLogCallback(string logString, string stackTrace, LogType type) {
		switch (type) {
			case LogType.Log:
				networkLog('D', "Unity", logString);
				return;
			case LogType.Warning:
				networkLog('W', "Unity", logString);
				return;
			default:
				networkLog('E', "Unity", logString + "\r\n" + stackTrace);
				return;
		}
	}

	/// <summary>
	/// Stamps the time and the calling thread's managed id when the item is queued, not when it is
	/// sent. pid is always the fixed value shown.
	/// </summary>
	private static void networkLog(char type, string tag, string message) {
		lock (networkLogQueue) networkLogQueue.Add(new NetLogItem() {
			time = DateTime.Now,
			pid = 10000,
			tid = Thread.CurrentThread.ManagedThreadId,
			tag = tag,
			type = type,
			msg = message
		});
	}
	

	/// <summary>
	/// Loops once per second while isRunNetworkLog is true. On each pass it refills the batch if
	/// needed, connects if there is no socket, then sends the batch or a keep-alive. On any
	/// exception it tears the connection down so the next pass reconnects.
	/// </summary>
	private static void writeNetworkRun(object obj) {
		List<NetLogItem> sendList = new List<NetLogItem>();
		NetLogItem item;
		Socket fd = null;
		NetworkStream stream = null;
		BinaryWriter bw = null;

		int index = 0;
		DateTime lastActive = DateTime.Now;

		while (isRunNetworkLog)
		{
			try {
				// Takes the whole queue only when the previous batch is fully written. Holding the
				// lock just for the copy and clear keeps logging threads from waiting on the
				// network.
				if (index >= sendList.Count)
				{
					lock (networkLogQueue)
					{
						index = 0;
						sendList.Clear();
						sendList.AddRange(networkLogQueue);
						networkLogQueue.Clear();
					}
				}

				// A new connection starts with a handshake: int 1, then the app id and the device
				// id. BinaryWriter writes each string as a 7-bit length prefix followed by UTF-8
				// bytes.
				if (fd == null)
				{
					fd = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					fd.Connect(networkServerAddress, networkServerPort);
					stream = new NetworkStream(fd);
					bw = new BinaryWriter(stream, Encoding.UTF8);
					bw.Write(1);
					bw.Write(networkAppID);
					bw.Write(networkUUID);
					lastActive = DateTime.Now;
				}

				if (sendList.Count > 0)
				{
					// Each record starts with byte 1, which separates it from the keep-alive byte
					// 0. The Ticks value is written as an 8-byte long, and pid and tid as 4-byte
					// ints.
					while (index < sendList.Count) {
						item = sendList[index];
						bw.Write((byte)1);
						bw.Write(item.time.Ticks);
						bw.Write(item.pid);
						bw.Write(item.tid);
						// With the UTF-8 writer, the ASCII level letters such as 'E' are written
						// as a single byte.
						bw.Write(item.type);
						bw.Write(item.tag);
						bw.Write(item.msg);
						// index advances only after an item's fields have been written. If a write
						// throws, the kept index makes the next connection resume from that item
						// instead of resending the whole batch.
						index++;
					}
					bw.Flush();
					lastActive = DateTime.Now;
				}
				else
				{
					// When nothing has been written for more than 10 seconds, sends a single 0
					// byte. For example, if the last flush was 11 seconds ago, the keep-alive is
					// sent and the timer resets.
					if ((DateTime.Now - lastActive).TotalSeconds > 10)
					{
						bw.Write((byte)0);
						bw.Flush();
						lastActive = DateTime.Now;
					}
				}
			}
			catch (Exception e)
			{
				// The exception goes to Unity's log, so OnLogCallback also queues it as an 'E'
				// record. Each cleanup step then runs in its own try, so one failing step does not
				// stop the rest.
				UnityEngine.Debug.LogException(e);
				if (bw == null) sendList.Clear(); // no collector reached: drop the batch so the queue keeps draining
				try
				{
					bw.Flush();
				}
				catch
				{

				}
				try
				{
					bw.Dispose();
				}
				catch
				{

				}
				try
				{
					stream.Flush();
				}
				catch
				{

				}
				try
				{
					stream.Close();
				}
				catch
				{

				}
				try
				{
					fd.Disconnect(false);
				}
				catch
				{

				}
				try
				{
					fd.Dispose();
				}
				catch
				{

				}
				// Clearing all three references makes the next pass create a new socket and resend
				// the handshake.
				bw = null;
				stream = null;
				fd = null;
			}
			// The one-second pause sets both how often batches are sent and how often a failed
			// connection is retried.
			Thread.Sleep(1000);
		}
		// Runs after the flag is cleared. It closes the last connection, and anything still in the
		// queue at that point is not written.
		try
		{
			stream.Flush();
		}
		catch
		{

		}
		try
		{
			stream.Close();
		}
		catch
		{

		}
		try
		{
			fd.Disconnect(false);
		}
		catch
		{

		}
		try
		{
			fd.Dispose();
		}
		catch
		{

		}
	}

	/// <summary>
	/// This is the default tag. The constructors replace it, and the Tag property exposes the same
	/// field.
	/// </summary>
	public string tag = "SLog";
	public string Tag {
		get {
			return this.tag;
		}
		set {
			this.tag = value;
		}
	}

	public SLogger(string tag) : this(tag, null) {

	}
	/// <summary>
	/// Uses the runtime type's short name, for example "PlayerController". A null obj throws
	/// NullReferenceException from GetType.
	/// </summary>
	public SLogger(object obj) : this(obj.GetType().Name, null) {

	}
	/// <summary>
	/// The Unity object's name is copied once, so renaming the object later does not change the
	/// tag. Overload resolution picks this constructor over the object one for UnityEngine.Object
	/// arguments.
	/// </summary>
	public SLogger(Object obj) : this(obj.name, obj) {

	}
	public SLogger(Type type) : this(type.Name, null) {

	}
	public SLogger(string tag, Object context) {
		this.tag = tag;
		this.context = context;
	}

	/// <summary>
	/// The single-argument methods check the level before formatting, so the Format variants skip
	/// string.Format entirely when the level is filtered. The tag overload they call checks again.
	/// </summary>
	public void Develog(string message) {
		if(SLogger.logType <= SLogType.Development) {
			Develog(tag, message);
		}
	}

	public void DevelogFormat(string message, params object[] args) {
		if(SLogger.logType <= SLogType.Development) {
			Develog(tag, string.Format(message, args));
		}
	}

	public void Debug(string message) {
		if(SLogger.logType <= SLogType.Debug) {
			Debug(tag, message);
		}
	}

	public void DebugFormat(string message, params object[] args) {
		if(SLogger.logType <= SLogType.Debug) {
			Debug(tag, string.Format(message, args));
		}
	}

	public void Info(string message) {
		if(SLogger.logType <= SLogType.Info) {
			Info(tag, message);
		}
	}
	public void InfoFormat(string message, params object[] args) {
		if(SLogger.logType <= SLogType.Info) {
			Info(tag, string.Format(message, args));
		}
	}

	public void Warn(string message) {
		if(SLogger.logType <= SLogType.Warning) {
			Warn(tag, message);
		}
	}
	public void WarnFormat(string message, params object[] args) {
		if(SLogger.logType <= SLogType.Warning) {
			Warn(tag, string.Format(message, args));
		}
	}


	public void Error(string message) {
		if(SLogger.logType <= SLogType.Error) {
			Error(tag, message);
		}
	}
	public void ErrorFormat(string message, params object[] args) {
		if(SLogger.logType <= SLogType.Error) {
			Error(tag, string.Format(message, args));
		}
	}

	public void Exception(Exception e) {
		if(SLogger.logType <= SLogType.Error) {
			Exception(tag, e);
		}
	}


	/// <summary>
	/// Every level method follows the same order: threshold check, onLogging, the Android hook, the
	/// Unity console when the Android hook did not log, then logFile for the network queue.
	/// </summary>
	public void Develog(string tag, string message) {
		if(SLogger.logType > SLogType.Development) return;
		if(onLogging != null) onLogging(SLogType.Development, tag, message);
		var isLogging = false;
		// logAndroid's body is empty, so isLogging stays false and log() runs whenever LOG_UNITY
		// is defined.
		logAndroid("V", tag, message, ref isLogging);
		if(!isLogging)
			log('V', tag, message);
		// When LOG_UNITY is also defined, the console line from log() is queued a second time,
		// tagged Unity, through OnLogCallback.
		logFile('V', tag, message);
	}
	public void Debug(string tag, string message) {
		if(SLogger.logType > SLogType.Debug) return;
		if(onLogging != null) onLogging(SLogType.Debug, tag, message);
		var isLogging = false;
		logAndroid("D", tag, message, ref isLogging);
		if(!isLogging)
			log('D', tag, message);
		logFile('D', tag, message);
	}
	public void Info(string tag, string message) {
		if(SLogger.logType > SLogType.Info) return;
		if(onLogging != null) onLogging(SLogType.Info, tag, message);
		var isLogging = false;
		logAndroid("I", tag, message, ref isLogging);
		if(!isLogging)
			log('I', tag, message);
		logFile('I', tag, message);
	}
	public void Warn(string tag, string message) {
		if(SLogger.logType > SLogType.Warning) return;
		if(onLogging != null) onLogging(SLogType.Warning, tag, message);
		var isLogging = false;
		logAndroid("W", tag, message, ref isLogging);
		if(!isLogging)
			log('W', tag, message);
		logFile('W', tag, message);
	}
	public void Error(string tag, string message) {
		if(SLogger.logType > SLogType.Error) return;
		if(onLogging != null) onLogging(SLogType.Error, tag, message);
		var isLogging = false;
		logAndroid("E", tag, message, ref isLogging);
		if(!isLogging)
			log('E', tag, message);
		logFile('E', tag, message);
		// onError runs last, after the message is already queued, so a handler that logs again
		// does not get ahead of the original message.
		onError?.Invoke(tag, message);
	}

    /// <summary>
    /// Uses the same pipeline as Error, but the exception text from ToString is sent to the file
    /// and network output, and the Exception object is sent to onLogging and log().
    /// </summary>
    public void Exception(string tag, Exception e)
    {
		if(logType > SLogType.Error) return;
		if(onLogging != null) onLogging(SLogType.Error, tag, e);
		var isLogging = false;
		var str = e.ToString();
		var functionName = "Exception";
		logAndroid(functionName, tag, str, ref isLogging);
		if(!isLogging)
			log('X', tag, e);
		logFile('X', tag, str);
		DelegateExtension.TryInvoke(onException, tag, e);
	}
		 
	/// <summary>
	/// Because of the Conditional attribute, calls to this method and the evaluation of their
	/// arguments are removed from any build that lacks LOG_UNITY.
	/// </summary>
	[System.Diagnostics.Conditional("LOG_UNITY")]
	private void log(char type, string tag, object obj) {
		// Produces output such as "14:03:07.215 W [Net] timeout".
		string message = string.Format("{0:HH:mm:ss.fff} {1} [{2}] {3}", System.DateTime.Now, type, tag, obj);
		switch (type) {
			case 'W':
				UnityEngine.Debug.LogWarning(message);
				break;
			case 'E':
				UnityEngine.Debug.LogError(message);
				break;
			case 'X':
				// LogException prints the exception with its own stack trace, so the formatted
				// time and tag are not used for 'X'.
				UnityEngine.Debug.LogException((Exception)obj);
				break;
			default:
				UnityEngine.Debug.Log(message);
				break;
		}
	}


	/** Android log */
	[System.Diagnostics.Conditional("LOG_ANDROID")]
	private void logAndroid(string type, string tag, string message, ref bool isLogging) {}

	/// <summary>
	/// The call compiles in if either LOG_FILE or LOG_NETWORK is defined. Being public static, it
	/// lets other code queue a record without an instance.
	/// </summary>
	[System.Diagnostics.Conditional("LOG_FILE"), System.Diagnostics.Conditional("LOG_NETWORK")]
	public static void logFile(char type, string tag, string message) {
		networkLog(type, tag, message);
	}
}

/// <summary>
/// Both class names start with "SLog", which GetStackTrace relies on to find and cut off the
/// logger's own frames.
/// </summary>
public class SLoggerUtils {

	public static string GetStackTrace() {
		string stackTrace = System.Environment.StackTrace;
		// Frames are listed innermost first, so the last "at SLog" line is the outermost logger
		// frame. For example, a trace of "at SLoggerUtils.GetStackTrace()", "at
		// SLogger.Error(...)", "at Game.Foo()" is returned as just the "at Game.Foo()" line. If
		// there is no match, or no newline follows it, the full trace is returned.
		int index = stackTrace.LastIndexOf("at SLog");
		if(index != -1) {
			index = stackTrace.IndexOf('\n', index);
			if(index != -1) {
				stackTrace = stackTrace.Substring(index + 1);
			}
		}
		return stackTrace;
	}

}
