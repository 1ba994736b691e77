using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using WiiMouseUtils.WiimotesPipedComm;

sealed class WiimoteManager
{
	private ReadyEventHandler connected;
	private VersionEventHandler versionReceived;
	private ReadyEventHandler disconnected;
	private WiimoteEventHandler wiimoteAdded;
	private WiimoteEventHandler wiimoteRemoved;
	private WiimoteEventHandler wiimoteChanged;
	protected Version serverVersion;
	protected Control syncControl = null;
	protected WiimoteCollection wiimotes;
	protected ObjectChannel pipe;
	protected uint serverProcessHandle = 0;
	protected int nextId = 1;
	protected Dictionary<string, int> idsByName = new Dictionary<string, int>();
	protected List<int> connectedIds = new List<int>();

	/// <summary>
	/// Constructor.
	/// Required with InvokeRequired argument if events are needed on different thread!
	/// </summary>
	/// <param name="form">Form object handled by main thread.</param>
	internal WiimoteManager(Control form)
	{
		wiimotes = new WiimoteCollection(this);
		syncControl = form;

		// The channel is created here but not connected; Connect attaches the handlers and opens
		// it.
		pipe = new ObjectChannel(StringDecoder.DecodeString(314268340), 1024, null);
		WiimotesData.RegisterMessageTypes(pipe.GetTypeRegistry());
	}

	// Events handled here
	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddConnectedHandler(ReadyEventHandler theEvent)
	{
		connected += theEvent;
	}

	/// <summary>
	/// Synchronized locks on this instance, so adding and removing handlers do not race with each
	/// other.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveConnectedHandler(ReadyEventHandler theEvent)
	{
		connected -= theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddVersionHandler(VersionEventHandler theEvent)
	{
		versionReceived += theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveVersionHandler(VersionEventHandler theEvent)
	{
		versionReceived -= theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddDisconnectedHandler(ReadyEventHandler theEvent)
	{
		disconnected += theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveDisconnectedHandler(ReadyEventHandler theEvent)
	{
		disconnected -= theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddWiimoteAddedHandler(WiimoteEventHandler theEvent)
	{
		wiimoteAdded += theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveWiimoteAddedHandler(WiimoteEventHandler theEvent)
	{
		wiimoteAdded -= theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddWiimoteRemovedHandler(WiimoteEventHandler theEvent)
	{
		wiimoteRemoved += theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveWiimoteRemovedHandler(WiimoteEventHandler theEvent)
	{
		wiimoteRemoved -= theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddWiimoteChangedHandler(WiimoteEventHandler theEvent)
	{
		wiimoteChanged += theEvent;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveWiimoteChangedHandler(WiimoteEventHandler theEvent)
	{
		wiimoteChanged -= theEvent;
	}

	/// <summary>
	/// Destructor.
	/// </summary>
	~WiimoteManager()
	{
		// Runs on the finalizer thread and can still raise removed events for every Wiimote still
		// tracked; a form already disposed at shutdown refuses them, and that must not end the
		// process.
		try
		{
			this.ResetState();
		}
		catch (InvalidOperationException)
		{
		}
	}

	internal bool Connect()
	{
		// no test mode
		return this.Connect(false);
	}

	internal bool Connect(bool test)
	{
		// Handlers are attached before connecting, so a connected event or an early message cannot
		// arrive before they are in place.
		pipe.AddObjectReceivedHandler(new ObjectChannel.ObjectReceivedHandler(this.HandlePipeMessage));
		pipe.AddConnected(new PipeClient.ConnectedHandler(this.HandleConnected));
		pipe.AddDisconnected(new PipeClient.DisconnectedHandler(this.HandleDisconnect));
		bool init = pipe.Connect(test);
		if (!init)
		{
			// Detaches the handlers again on failure, so a later Connect call does not register
			// them twice.
			this.ResetState();
			return false;
		}

		return true;
	}

	internal void Shutdown()
	{
		pipe.Stop();
	}

	/// <summary>
	/// Raised when the connection to the server is established.
	/// </summary>
	protected void RaiseConnected()
	{
		// event occurs
		if (connected != null)
		{
			if (syncControl == null)
			{
				connected(this);
			}
			else
			{
				// Invoke blocks the pipe thread until the interface thread has run the handlers.
				// With no syncControl, handlers run on the pipe thread instead.
				this.syncControl.Invoke(new ReadyEventHandler(connected), new object[] { this });
			}
		}
	}

	/// <summary>
	/// Raised when the version information of the server arrives.
	/// </summary>
	protected void RaiseVersionReceived()
	{
		// event occurs
		if (versionReceived != null)
		{
			if (syncControl == null)
			{
				versionReceived(this);
			}
			else
			{
				this.syncControl.Invoke(new VersionEventHandler(versionReceived), new object[] { this });
			}
		}
	}

	/// <summary>
	/// Raised when the connection to the server is lost.
	/// </summary>
	protected void RaiseDisconnected()
	{
		// event occurs
		if (disconnected != null)
		{
			if (syncControl == null)
			{
				disconnected(this);
			}
			else
			{
				this.syncControl.Invoke(new DisconnectedEventHandler(disconnected.Invoke), new object[] { this });
			}
		}
	}

	/// <summary>
	/// function treats events sent by the child class
	/// </summary>
	/// <param name="wiimote">the changing Wiimote</param>
	protected void OnWiimoteAdded(WiimoteInfo wiimote)
	{
		// The ID is recorded before the event is raised, so handlers already see it in
		// GetConnectedIds.
		lock (connectedIds)
		{
			this.connectedIds.Add(wiimote.ID);
		}

		// event occurs
		if (wiimoteAdded != null)
		{
			if (syncControl == null)
			{
				wiimoteAdded(this, wiimote);
			}
			else
			{
				this.syncControl.Invoke(new WiimoteEventHandler(wiimoteAdded), new object[] { this, wiimote });
			}
		}
	}

	/// <summary>
	/// function treats events sent by the child class
	/// </summary>
	/// <param name="wiimote">the changing Wiimote</param>
	protected void OnWiimoteRemoved(WiimoteInfo wiimote)
	{
		lock (connectedIds)
		{
			this.connectedIds.Remove(wiimote.ID);
		}

		// event occurs
		if (wiimoteRemoved != null)
		{
			if (syncControl == null)
			{
				wiimoteRemoved(this, wiimote);
			}
			else
			{
				this.syncControl.Invoke(new WiimoteEventHandler(wiimoteRemoved), new object[] { this, wiimote });
			}
		}
	}

	/// <summary>
	/// function treats events sent by the child class
	/// </summary>
	/// <param name="wiimote">the changing Wiimote</param>
	protected void OnWiimoteChanged(WiimoteInfo wiimote)
	{
		// event occurs
		if (wiimoteChanged != null)
		{
			if (syncControl == null)
			{
				wiimoteChanged(this, wiimote);
			}
			else
			{
				this.syncControl.Invoke(new WiimoteEventHandler(wiimoteChanged), new object[] { this, wiimote });
			}
		}
	}

	/// <summary>
	/// Processes updates of various properties from the API server.
	/// This function gets called by the pipe channel.
	/// </summary>
	/// <param name="comm">Sender of the message.</param>
	/// <param name="dataType">Type that should be sent</param>
	/// <param name="data">Data that is sent</param>
	protected void HandlePipeMessage(ObjectChannel comm, Type dataType, object data)
	{
		// The type checks are separate ifs, so each message goes only to the branch that matches
		// its type.
		if (dataType == typeof(WiimotesData.VersionMessage))
		{
			WiimotesData.VersionMessage versionData = (WiimotesData.VersionMessage)data;

			// The server's process handle comes from the version message. LoadSample needs it to be
			// nonzero for global uploads.
			this.serverProcessHandle = versionData.ProcessHandle;
			// The four message fields become major, minor, build and revision, in that order.
			this.serverVersion = new Version(versionData.Major, versionData.Minor, versionData.Build, versionData.Revision);
			this.GetWiimotes().HandleVersion(versionData);

			this.RaiseVersionReceived();
		}
		if (dataType == typeof(WiimotesData.WiimoteDeviceInfo))
		{
			this.GetWiimotes().UpdateDeviceInfo((WiimotesData.WiimoteDeviceInfo)data);
		}
		if (dataType == typeof(WiimotesData.WiimoteRemoved))
		{
			this.GetWiimotes().HandleWiimoteRemoved((WiimotesData.WiimoteRemoved)data);
		}
		if (dataType == typeof(WiimotesData.WiimoteData))
		{
			this.GetWiimotes().UpdateWiimoteData((WiimotesData.WiimoteData)data);
		}
	}

	/// <summary>
	/// Processes the loss of the server connection.
	/// </summary>
	/// <param name="client">Sender of the message.</param>
	protected void HandleDisconnect(PipeClient client)
	{
		this.ResetState();
		this.RaiseDisconnected();
	}

	/// <summary>
	/// Processes the established server connection.
	/// </summary>
	/// <param name="client">Sender of the message.</param>
	protected void HandleConnected(PipeClient client)
	{
		this.RaiseConnected();
	}

	protected void ResetState()
	{
		this.serverProcessHandle = 0;
		this.nextId = 1;
		this.idsByName.Clear();
		// A newly made delegate removes the one added in Connect, because delegates compare equal
		// by target and method. This lets Connect attach them again without doubling them.
		pipe.RemoveObjectReceivedHandler(new ObjectChannel.ObjectReceivedHandler(this.HandlePipeMessage));
		pipe.RemoveConnected(new PipeClient.ConnectedHandler(this.HandleConnected));
		pipe.RemoveDisconnected(new PipeClient.DisconnectedHandler(this.HandleDisconnect));

		// Takes a snapshot of the values first, because HandleWiimoteRemoved deletes entries from
		// the dictionary that is being walked. Each removal still raises the removed event and
		// takes the ID out of connectedIds.
		List<WiimoteInfo> snapshot = new List<WiimoteInfo>(wiimotes.Values);
		// do individual notification...
		WiimotesData.WiimoteRemoved removal;
		foreach (WiimoteInfo info in snapshot)
		{
			removal = new WiimotesData.WiimoteRemoved();
			removal.ID = info.ID;
			this.wiimotes.HandleWiimoteRemoved(removal);
		}
	}


	//// From here on the methods are for others to call.

	internal void SendMotionPlusEnable(int controllerID, bool enable)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.MotionPlusEnable sndMsg = new WiimotesData.MotionPlusEnable();
		sndMsg.Id = controllerID;
		sndMsg.Enabled = enable;
		localComm.SendObject(sndMsg);
	}

	internal void SendBalanceBoardCalibration(int controllerID)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.BalanceBoardCalibration sndMsg = new WiimotesData.BalanceBoardCalibration();
		sndMsg.Id = controllerID;
		localComm.SendObject(sndMsg);
	}

	internal void SendSingleUpdateRequest(int controllerID)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.ReportingRequest sndMsg = new WiimotesData.ReportingRequest();
		sndMsg.Id = controllerID;
		sndMsg.Continuous = WiimotesData.ContinuousReporting.None;
		localComm.SendObject(sndMsg);
	}

	internal void SendContinuousReporting(int controllerID, bool enable)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.ReportingRequest sndMsg = new WiimotesData.ReportingRequest();
		sndMsg.Id = controllerID;
		sndMsg.Continuous = (enable) ? WiimotesData.ContinuousReporting.Enable : WiimotesData.ContinuousReporting.Disable;
		localComm.SendObject(sndMsg);
	}

	internal void SendPlayPCM(int controllerID, WiimotesData.SampleMode sampleMode, float sampleRate, float volume, string fileName, WiimotesData.PlayMode PlayMode, int dontPlayWaitMS, uint loop)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.PlayPCMCommand sndMsg = new WiimotesData.PlayPCMCommand();
		sndMsg.Id = controllerID;
		sndMsg.Mode = sampleMode;
		sndMsg.SampleRate = sampleRate;
		sndMsg.Volume = volume;
		sndMsg.Name = fileName;
		sndMsg.Playback = PlayMode;
		sndMsg.DontPlayWaitMS = dontPlayWaitMS;
		sndMsg.Loop = loop;
		localComm.SendObject(sndMsg);
	}

	internal bool TrySendPlayPCMSound(int controllerID, float sampleRate, float volume, string key, WiimotesData.PlayMode PlayMode, int dontPlayWaitMS, uint loop)
	{
		int soundIndex;
		// Nothing is sent and false is returned when the key has no loaded sample.
		if (this.idsByName.TryGetValue(key, out soundIndex))
		{
			ObjectChannel localComm = this.GetPipe();
			WiimotesData.PlayPCMSoundCommand sndMsg = new WiimotesData.PlayPCMSoundCommand();
			sndMsg.Id = controllerID;
			sndMsg.SampleRate = sampleRate;
			sndMsg.Volume = volume;
			sndMsg.Index = soundIndex;
			sndMsg.Mode = PlayMode;
			sndMsg.DontPlayWaitMS = dontPlayWaitMS;
			sndMsg.Loop = loop;
			localComm.SendObject(sndMsg);
			// Message Sent
			return true;
		}
		// Message Not Sent
		return false;
	}

	internal void SendMotionPlusYawReset(int controllerID, float yawDegrees)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.MotionPlusYawReset sndMsg = new WiimotesData.MotionPlusYawReset();
		sndMsg.Id = controllerID;
		sndMsg.YawDegrees = yawDegrees;
		localComm.SendObject(sndMsg);
	}

	internal void SendRemoveSound(int soundIndex)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.RemoveSoundCommand sndMsg = new WiimotesData.RemoveSoundCommand();
		sndMsg.SoundIndex = soundIndex;
		localComm.SendObject(sndMsg);
	}

	internal void SendAudioData(int soundIndex, WiimotesData.SampleMode sampleMode, float sampleRate, int lengthBytes, IntPtr data)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.SoundDataHeader sndMsg = new WiimotesData.SoundDataHeader();
		sndMsg.Id = soundIndex;
		sndMsg.Mode = sampleMode;
		sndMsg.Rate = sampleRate;
		sndMsg.Length = lengthBytes;
		sndMsg.Buffer = data;

		localComm.SendObject(sndMsg);
	}

	internal unsafe void SendAudioChunk(int soundIndex, WiimotesData.SampleMode sampleMode, float sampleRate, int chunkIndex, int totalLength, byte[] data)
	{
		WiimotesData.SoundSampleData sndMsg = new WiimotesData.SoundSampleData();
		sndMsg.Id = soundIndex;
		sndMsg.Format = sampleMode;
		sndMsg.Rate = sampleRate;
		sndMsg.ChunkIndex = chunkIndex;
		// The chunk length is always 512, whatever was actually read. The real size can only be
		// worked out from the total length and the chunk index.
		sndMsg.ChunkLength = 512;
		sndMsg.TotalLength = totalLength;
		// Copies data.Length bytes into the fixed block, so data must be no longer than that
		// block. LoadSample always passes its 512-byte buffer.
		Marshal.Copy(data, 0, new IntPtr(&sndMsg.Block.Sample), data.Length);

		this.GetPipe().SendObject(sndMsg);
	}

	internal void SendPlayStop(int controllerID)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.PlayStopCommand sndMsg = new WiimotesData.PlayStopCommand();
		sndMsg.Id = controllerID;
		localComm.SendObject(sndMsg);
	}

	internal void SendTone(int controllerID, float frequency, float volume, byte shape, int length, WiimotesData.PlayMode PlayMode, int dontPlayWaitMS)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.ToneCommand sndMsg = new WiimotesData.ToneCommand();
		sndMsg.Id = controllerID;
		sndMsg.Frequency = frequency;
		sndMsg.Volume = volume;
		sndMsg.Shape = shape;
		sndMsg.Length = length;
		sndMsg.Mode = PlayMode;
		sndMsg.DontPlayWaitMS = dontPlayWaitMS;
		localComm.SendObject(sndMsg);
	}

	internal void SendLeds(int controllerID, bool led1, bool led2, bool led3, bool led4)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.LedStates sndMsg = new WiimotesData.LedStates();
		sndMsg.Id = controllerID;
		sndMsg.Led1 = led1;
		sndMsg.Led2 = led2;
		sndMsg.Led3 = led3;
		sndMsg.Led4 = led4;
		localComm.SendObject(sndMsg);
	}

	internal void SendRumble(int controllerID, bool enable)
	{
		ObjectChannel localComm = this.GetPipe();
		WiimotesData.RumbleCommand sndMsg = new WiimotesData.RumbleCommand();
		sndMsg.Id = controllerID;
		sndMsg.Enabled = enable;
		localComm.SendObject(sndMsg);
	}

	internal bool HasWiimote(int controllerID)
	{
		return this.GetWiimotes().ContainsKey(controllerID);
	}

	internal bool ContainsName(string key)
	{
		return this.idsByName.ContainsKey(key);
	}

	internal bool RemoveByName(string key)
	{
		int soundIndex;
		if (this.idsByName.TryGetValue(key, out soundIndex))
		{
			this.SendRemoveSound(soundIndex);
			this.idsByName.Remove(key);
			return true;
		}
		// Soundfile not found
		return false;
	}

	/// <summary>
	/// Returns false without uploading when uploadGlobal is set but no process handle has arrived
	/// yet, when the key already has an index, or when the unmanaged buffer cannot be allocated. A
	/// key that already exists keeps its old sample; remove it first with RemoveByName to replace
	/// it.
	/// </summary>
	internal bool LoadSample(string key, Stream stream, WiimotesData.SampleMode sampleMode, float sampleRate, bool uploadGlobal)
	{
		// A global upload needs the server's process handle, which arrives only with the version
		// message.
		if (uploadGlobal && this.serverProcessHandle == 0)
		{
			return false;
		}

		int soundIndex;
		if (!this.idsByName.TryGetValue(key, out soundIndex))
		{
			// Indices start at 1 and only grow until ResetState; the key is registered before the
			// upload, so it stays registered even if the upload below returns false.
			soundIndex = this.nextId++;
			this.idsByName.Add(key, soundIndex);

			// The stream must be seekable, because it is rewound here and its Length is read.
			stream.Position = 0;

			// Taken only when uploadGlobal is set, and then with a nonzero handle, since the check
			// above already returned for a global upload with a zero handle. This path passes the
			// whole sample as one unmanaged block, and SendAudioData sends only its pointer and size.
			if (uploadGlobal)
			{
				NativeBuffer memAlloc;
				using (memAlloc = new NativeBuffer(this.serverProcessHandle))
				{
					byte[] wavBuffer = new byte[stream.Length];
					stream.Read(wavBuffer, 0, (int)stream.Length);
					IntPtr wavPointer = memAlloc.Allocate(((uint)stream.Length));
					if (wavPointer == IntPtr.Zero)
					{
						return false;
					}
					memAlloc.CopyToUnmanaged(wavPointer, wavBuffer);
					// Detach runs after the copy and before the pointer is sent, so the block the
					// service receives is already filled.
					memAlloc.Detach(wavPointer);

					this.SendAudioData(soundIndex, sampleMode, sampleRate, (int)stream.Length, wavPointer);
					return true;
				}
			}

			// Send the sample in chunks of 512 bytes
			stream.Position = 0;
			byte[] chunk = new byte[512];
			int i = 0;
			int read = 512;
			// Keeps reading while each read fills all 512 bytes, and every pass sends one chunk,
			// including the last short or empty read. For example, 1100 bytes reads 512, 512 and
			// 76 and sends chunks 0, 1 and 2. 1024 bytes reads 512, 512 and 0 and also sends three
			// chunks; the last one still holds the previous bytes in the buffer.
			while (read == 512)
			{
				read = stream.Read(chunk, 0, 512);
				// The chunk index i and the full stream length travel with every chunk, so the
				// receiver can place each block and tell how much of the total has arrived.
				this.SendAudioChunk(soundIndex, sampleMode, sampleRate, i, (int)stream.Length, chunk);
				++i;
			}
			return true;
		}
		return false;
	}

	protected WiimoteCollection GetWiimotes()
	{
		return wiimotes;
	}

	protected ObjectChannel GetPipe()
	{
		return pipe;
	}

	internal int GetWiimoteCount()
	{
		return wiimotes.Count;
	}

	internal List<WiimoteInfo> GetWiimoteList()
	{
		return this.GetWiimotes().GetWiimoteItems();
	}

	internal WiimoteInfo GetWiimote(int ID)
	{
		return this.GetWiimotes()[ID];
	}

	internal bool IsConnected()
	{
		return pipe.IsConnected();
	}

	internal List<int> GetConnectedIds()
	{
		// Returns the live list itself, which OnWiimoteAdded and OnWiimoteRemoved change under a
		// lock on it. Callers should lock on it while reading.
		return connectedIds;
	}

	internal Version GetServerVersion()
	{
		// Before any version message arrives, this returns 0.0 instead of null.
		if (serverVersion == null)
		{
			return new Version();
		}
		return serverVersion;
	}

	#region WiimoteCollection Class
	/// <summary>
	/// Wiimote list.
	/// </summary>
	internal sealed class WiimoteCollection : Dictionary<int, WiimoteInfo>
	{
		protected WiimoteManager manager; // owning manager
		/// <summary>
		/// Keeps the Wiimotes in the order they were added, which the dictionary does not
		/// guarantee. AddWiimote and RemoveWiimote change both under the same lock.
		/// </summary>
		protected List<WiimoteInfo> wiimoteList = new List<WiimoteInfo>(); // dictionaries do not implement sorted lists

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manager"></param>
		internal WiimoteCollection(WiimoteManager manager)
		{
			this.manager = manager;
		}

		/// <summary>
		/// Add a new Wiimote.
		/// </summary>
		/// <param name="ID"></param>
		/// <returns></returns>
		internal WiimoteInfo AddWiimote(int ID)
		{
			WiimoteInfo w = new WiimoteInfo(this.manager, ID);

			lock (this)
			{
				wiimoteList.Add(w);
				// Dictionary.Add throws for an ID that is already present. GetOrAddWiimote checks
				// first, so this is only called for new IDs.
				base.Add(ID, w);
			}

			return w;
		}

		/// <summary>
		/// Remove Wiimote.
		/// </summary>
		/// <param name="ID"></param>
		internal void RemoveWiimote(int ID)
		{
			lock (this)
			{
				// The indexer throws if the ID is absent. RemoveWiimoteById checks ContainsKey
				// first.
				wiimoteList.Remove(base[ID]);
				Remove(ID);
			}
		}

		/// <summary>
		/// Receives the version message.
		/// </summary>
		/// <param name="data">Version message</param>
		internal void HandleVersion(WiimotesData.VersionMessage data)
		{
		}

		/// <summary>
		/// Apply a DeviceInfo update to its Wiimote.
		/// </summary>
		/// <param name="data">DeviceInfo message</param>
		internal void UpdateDeviceInfo(WiimotesData.WiimoteDeviceInfo data)
		{
			WiimoteInfo wiimote;
			bool exists;

			wiimote = this.GetOrAddWiimote(data.ID, out exists);
			// Compares against the previous flags before DeviceInfo is overwritten, so a change
			// event can fire. For a new Wiimote it fires before the added event.
			this.ApplyDeviceState(wiimote, data.HasWiimote, data.MotionPlusActive, data.HasNunchuk, data.HasClassicController, data.HasBalanceBoard);
			wiimote.DeviceInfo = data;

			wiimote.MarkDeviceInfoValid();

			// The added event is raised only after the info is stored and marked valid, so
			// handlers see filled data.
			if (!exists)
			{
				this.manager.OnWiimoteAdded(wiimote);
			}
		}

		/// <summary>
		/// Handle a Wiimote disconnect.
		/// </summary>
		/// <param name="data">Diconnected Wiimote ID</param>
		internal void HandleWiimoteRemoved(WiimotesData.WiimoteRemoved data)
		{
			this.RemoveWiimoteById(data.ID);
		}


		/// <summary>
		/// Apply a Wiimote data frame to its Wiimote.
		/// </summary>
		/// <param name="data">WiimoteData structure</param>
		internal void UpdateWiimoteData(WiimotesData.WiimoteData data)
		{
			WiimoteInfo wiimote;
			bool exists;

			wiimote = this.GetOrAddWiimote(data.ID, out exists);
			this.ApplyDeviceState(wiimote, data.HasWiimote, data.MotionPlusActive, data.HasNunchuk, data.HasClassicController, data.HasBalanceBoard);
			wiimote.Data = data;

			wiimote.MarkDataValid();

			if (!exists)
			{
				this.manager.OnWiimoteAdded(wiimote);
			}
		}

		/// <summary>
		/// Get wiimote of a given id or add a new one if it does not exist already.
		/// </summary>
		/// <param name="ID">New Wiimote id</param>
		/// <param name="exists">True if the Wiimote already existed.</param>
		/// <returns>Wiimote of the given id</returns>
		protected WiimoteInfo GetOrAddWiimote(int ID, out bool exists)
		{
			WiimoteInfo wiimote;
			exists = this.TryGetValue(ID, out wiimote);
			if (!exists)
			{
				// Add new Controller
				wiimote = this.AddWiimote(ID);
				return wiimote;
			}
			else
			{
				return wiimote;
			}
		}

		/// <summary>
		/// Remove a Wiimote and notify about it.
		/// </summary>
		/// <param name="ID">Wiimote ID to remove</param>
		protected void RemoveWiimoteById(int ID)
		{
			lock (this)
			{
				if (ContainsKey(ID))
				{
					// Raised before the entry is removed, so handlers can still look the Wiimote
					// up by ID. This runs inside the collection lock, and with a syncControl it
					// waits on the interface thread while holding that lock.
					this.manager.OnWiimoteRemoved(base[ID]);
					this.RemoveWiimote(ID);
				}
			}
		}

		/// <summary>
		/// Set the device state of the Wiimote.
		/// </summary>
		/// <param name="wiimoteInfo">Wiimote to change</param>
		/// <param name="hasWiimote">True is Wiimote is active.</param>
		/// <param name="motionPlusActive">True if MotionPlus is active.</param>
		/// <param name="hasNunchuk">False if Nunchuck is inactive.</param>
		/// <param name="hasClassicController">False if Classic Controller is inactive.</param>
		/// <param name="hasBalanceBoard">False if Balance Board is inactive.</param>
		protected void ApplyDeviceState(WiimoteInfo wiimoteInfo, bool hasWiimote, bool motionPlusActive, bool hasNunchuk, bool hasClassicController, bool hasBalanceBoard)
		{
			// Fires the changed event only when at least one attachment flag differs. Both
			// DeviceInfo and Data are updated, so their flags stay the same.
			if (wiimoteInfo.DeviceInfo.HasWiimote != hasWiimote || wiimoteInfo.DeviceInfo.MotionPlusActive != motionPlusActive || wiimoteInfo.DeviceInfo.HasNunchuk != hasNunchuk || wiimoteInfo.DeviceInfo.HasClassicController != hasClassicController || wiimoteInfo.DeviceInfo.HasBalanceBoard != hasBalanceBoard)
			{
				wiimoteInfo.DeviceInfo.HasWiimote = hasWiimote;
				wiimoteInfo.DeviceInfo.MotionPlusActive = motionPlusActive;
				wiimoteInfo.DeviceInfo.HasNunchuk = hasNunchuk;
				wiimoteInfo.DeviceInfo.HasClassicController = hasClassicController;
				wiimoteInfo.DeviceInfo.HasBalanceBoard = hasBalanceBoard;

				wiimoteInfo.Data.HasWiimote = hasWiimote;
				wiimoteInfo.Data.MotionPlusActive = motionPlusActive;
				wiimoteInfo.Data.HasNunchuk = hasNunchuk;
				wiimoteInfo.Data.HasClassicController = hasClassicController;
				wiimoteInfo.Data.HasBalanceBoard = hasBalanceBoard;

				wiimoteInfo.MarkExtensionChanged();

				this.manager.OnWiimoteChanged(wiimoteInfo);
			}
		}

		internal List<WiimoteInfo> GetWiimoteItems()
		{
			return wiimoteList;
		}
	}
	#endregion

	// Event methods
	internal delegate void WiimoteEventHandler(WiimoteManager manager, WiimoteInfo wiimote); // specifies parameters to events
	internal delegate void ReadyEventHandler(WiimoteManager manager); // specifies parameters to events
	internal delegate void DisconnectedEventHandler(WiimoteManager manager);
	internal delegate void VersionEventHandler(WiimoteManager manager);
}
