using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Windows.Forms;
using WiiMouseUtils.WiimotesPipedComm;
using WaveFiles;

namespace WiiMouseUtils.WiimotesPipedComm
{
    /// <summary>
    /// This wraps WiimoteManager and re-raises its notifications as public events. When a sync
    /// control is given, the events are raised on that control's thread.
    /// </summary>
    public class WiiMouseClient
    {
        #region Events

        public delegate void WiiMouseClientNotifyEventHandler(WiiMouseClient sender);
        public delegate void WiiMouseClientInfoEventHandler(WiiMouseClient sender, WiimoteInfo wiimote);

        public event WiiMouseClientNotifyEventHandler Connected;
        public event WiiMouseClientNotifyEventHandler WiimotesInfoReceived;
        public event WiiMouseClientNotifyEventHandler Disconnected;

        public event WiiMouseClientInfoEventHandler WiimoteConnected;
        public event WiiMouseClientInfoEventHandler WiimoteDisconnected;
        public event WiiMouseClientInfoEventHandler WiimoteExtensionChanged;
        #endregion

        #region Private members
        internal WiimoteManager manager;
        internal Control syncControl;
        #endregion

        /// <summary>
        /// Get a new instance of WiiMouse class. This is the main class for communicating with the Wii Mouse™ Server.
        /// </summary>
        /// <param name="eventSync">The window forms control that should be synchronized when accessing event handlers</param>
        public WiiMouseClient(Control eventSync) 
        {
            // With a null control, syncControl stays null and every event is raised directly on
            // whatever thread the manager reports from.
            if (eventSync != null)
                this.syncControl = eventSync;

            // All six handlers are attached before any call to Connect is possible, so no early
            // notification goes unforwarded.
            manager = new WiimoteManager(null);

            manager.AddConnectedHandler(new WiimoteManager.ReadyEventHandler(HandleConnected));
            manager.AddDisconnectedHandler(new WiimoteManager.ReadyEventHandler(HandleDisconnected));

            manager.AddWiimoteAddedHandler(new WiimoteManager.WiimoteEventHandler(HandleWiimoteConnected));
            manager.AddWiimoteRemovedHandler(new WiimoteManager.WiimoteEventHandler(HandleWiimoteDisconnected));
            manager.AddWiimoteChangedHandler(new WiimoteManager.WiimoteEventHandler(HandleExtensionChanged));

            manager.AddVersionHandler(new WiimoteManager.VersionEventHandler(HandleWiimotesInfo));
        }
        /// <summary>
        /// Removal uses new delegate instances. This still detaches the originals because delegates
        /// compare equal when their target and method match.
        /// </summary>
        ~WiiMouseClient() 
        {
            syncControl = null;

            manager.RemoveConnectedHandler(new WiimoteManager.ReadyEventHandler(HandleConnected));
            manager.RemoveDisconnectedHandler(new WiimoteManager.ReadyEventHandler(HandleDisconnected));

            manager.RemoveWiimoteAddedHandler(new WiimoteManager.WiimoteEventHandler(HandleWiimoteConnected));
            manager.RemoveWiimoteRemovedHandler(new WiimoteManager.WiimoteEventHandler(HandleWiimoteDisconnected));
            manager.RemoveWiimoteChangedHandler(new WiimoteManager.WiimoteEventHandler(HandleExtensionChanged));

            manager = null;
        }
        /// <summary>Called when the wii mouse server is connected to the client.</summary>
        protected virtual void OnConnected()
        {
            // The null check and the call are not atomic. A handler removed in between leads to a
            // NullReferenceException, which is caught here. Handler exceptions of these two types
            // are swallowed too.
            try
            {
                if (this.Connected != null)
                {
                    // Control.Invoke runs the handlers on the control's thread and blocks the
                    // calling thread until they return.
                    if (this.syncControl == null)
                        this.Connected(this);
                    else
                        this.syncControl.Invoke(this.Connected, this);
                }
            }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }
        /// <summary>Called when the wii mouse server is disconnected from the client.</summary>
        protected virtual void OnDisconnected()
        {
            try
            {
                if (this.Disconnected != null)
                {
                    if (this.syncControl == null)
                        this.Disconnected(this);
                    else
                        this.syncControl.Invoke(this.Disconnected, this);
                }
            }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }
        /// <summary>Called when information about connected wiimotes is received.</summary>
        protected virtual void OnWiimotesInfoReceived()
        {
            try
            {
                if (this.WiimotesInfoReceived != null)
                {
                    if (this.syncControl == null)
                        this.WiimotesInfoReceived(this);
                    else
                        this.syncControl.Invoke(this.WiimotesInfoReceived, this);
                }
            }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }
        /// <summary>Called when a wiimote is connected to the server.</summary>
        /// <param name="wiimote">The wiimote that was connected.</param>
        protected virtual void OnWiimoteConnected(WiimoteInfo wiimote)
        {
            try
            {
                if (this.WiimoteConnected != null)
                {
                    // The info object is passed as an Invoke argument, so handlers receive the
                    // same instance on the UI thread.
                    if (this.syncControl == null)
                        this.WiimoteConnected(this, wiimote);
                    else
                        this.syncControl.Invoke(this.WiimoteConnected, this, wiimote);
                }
            }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }
        /// <summary>Called when a wiimote is disconnected from the server.</summary>
        /// <param name="wiimote">The wiimote that was disconnected.</param>
        protected virtual void OnWiimoteDisconnected(WiimoteInfo wiimote)
        {
            try
            {
                if (this.WiimoteDisconnected != null)
                {
                    if (this.syncControl == null)
                        this.WiimoteDisconnected(this, wiimote);
                    else
                        this.syncControl.Invoke(this.WiimoteDisconnected, this, wiimote);
                }
            }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }
        /// <summary>Called when a extension state changed on the wiimote.</summary>
        /// <param name="wiimote">The wiimote with the extension state that was changed.</param>
        protected virtual void OnWiimoteExtensionChanged(WiimoteInfo wiimote)
        {
            try
            {
                if (this.WiimoteExtensionChanged != null)
                {
                    if (this.syncControl == null)
                        this.WiimoteExtensionChanged(this, wiimote);
                    else
                        this.syncControl.Invoke(this.WiimoteExtensionChanged, this, wiimote);
                }
            }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// These internal handlers only forward to the virtual On* methods, so subclasses can
        /// override the raising logic in one place.
        /// </summary>
        internal void HandleWiimotesInfo(WiimoteManager sender)
        {
            OnWiimotesInfoReceived();
        }

        internal void HandleExtensionChanged(WiimoteManager sender, WiimoteInfo info)
        {
            OnWiimoteExtensionChanged(info);
        }
        internal void HandleWiimoteDisconnected(WiimoteManager sender, WiimoteInfo info)
        {
            OnWiimoteDisconnected(info);
        }
        internal void HandleWiimoteConnected(WiimoteManager sender, WiimoteInfo info)
        {
            OnWiimoteConnected(info);
        }
        internal void HandleDisconnected(WiimoteManager sender)
        {
            OnDisconnected();
        }
        internal void HandleConnected(WiimoteManager sender)
        {
            OnConnected();
        }
        /// <summary>
        /// Checks if a wiimote ID exists and is available.
        /// </summary>
        /// <param name="id">The wiimote ID to ckeck if exists.</param>
        /// <returns>Returns true if the wiimote ID exists.</returns>
        public bool WiimoteExists(int id) { return this.manager.HasWiimote(id); }
        /// <summary>
        /// Checks if a sound exists on the server.
        /// </summary>
        /// <param name="name">The name of the sound to check for.</param>
        /// <returns>True if the sound exists or false.</returns>
        public bool SoundExists(string name) { return this.manager.ContainsName(name); }
        /// <summary>
        /// Removes a sound.
        /// </summary>
        /// <param name="name">The name of the sound to remove.</param>
        /// <returns>True if the sound was removed or false.</returns>
        public bool RemoveSound(string name) { return this.manager.RemoveByName(name); }
        /// <summary>
        /// Connects to the Wii Mouse™ Server
        /// </summary> 
        /// <returns>True if connected, false is connection failed.</returns>
        public bool Connect() { return this.manager.Connect(); }
        /// <summary>
        /// Connects to the Wii Mouse™ Server
        /// </summary> 
        /// <param name="waitForConnection">True if this functions should wait until connected to the server.</param>
        /// <returns>True if connected or false if not.</returns>
        public bool Connect(bool waitForConnection) { return this.manager.Connect(waitForConnection); }
        /// <summary>Disconnects from the Wii Mouse™ Server</summary>
        public void Disconnect() { this.manager.Shutdown(); }

        /// <summary>
        /// Adds a new sound to all Wiimotes.
        /// </summary>
        /// <param name="name">The name of the sound.</param>
        /// <param name="data">A stream with the sound raw data.</param>
        /// <param name="sampleMode">The sample mode of the raw data.</param>
        /// <param name="sampleRate">The sample rate in hertz for the raw sound data on the Wiimote's speaker.</param>
        /// <param name="useExternalProcessMemory">Whether external process memory should be used to transfer the data.</param>
        /// <returns>True if the new sound was added or false if the server process couldn't be contacted or the interaction failed for some reason.</returns>
        public bool AddSound(string name, Stream data, WiimotesData.SampleMode sampleMode, float sampleRate, bool useExternalProcessMemory)
        {
            // useExternalProcessMemory selects how the sample bytes reach the server process. The
            // stream is passed through unchanged.
            return this.manager.LoadSample(name, data, sampleMode, sampleRate, useExternalProcessMemory);
        }
        /// <summary>
        /// Converts WAVE audio file data to an 8-bit signed PCM stream.
        /// </summary>
        /// <param name="data">The raw data of the wav file.</param>
        /// <param name="bufferSize">The size of the buffer used for the conversion.</param>
        /// <param name="mixMode">When converting to mono sample mode, tells how to mix the stereo sample.</param>
        /// <param name="sampleRate">Receives the sample rate of the wave data.</param>
        /// <returns>A stream with the converted PCM data.</returns>
        public static MemoryStream ConvertWaveFileTo8BitSignedPCM(byte[] data, int bufferSize, ChannelMode mixMode, out uint sampleRate)
        {
            // The cast relies on ChannelMode and WaveFile.ChannelMixMode having the same numeric
            // values (Left = 0, Right = 1, Mix = 2). Reordering either enum changes which channel
            // is used.
            return PcmConverter.DecodeBytes(data, bufferSize, (WaveFile.ChannelMixMode)mixMode, out sampleRate);
        }
        /// <summary>
        /// Converts WAVE audio file data to a 4-bit signed PCM stream.
        /// </summary>
        /// <param name="data">The raw data of the wav file.</param>
        /// <param name="bufferSize">The size of the buffer used for the conversion.</param>
        /// <param name="mixMode">When converting to mono sample mode, tells how to mix the stereo sample.</param>
        /// <param name="sampleRate">Receives the sample rate of the wave data.</param>
        /// <returns>A stream with the converted PCM data.</returns>
        public static MemoryStream ConvertWaveFileTo4BitSignedPCM(byte[] data, int bufferSize, ChannelMode mixMode, out uint sampleRate)
        {
            // This is the same path as the 8-bit conversion but ends in 4-bit output. It uses the
            // same enum cast and must keep the same value order.
            return PcmConverter.DecodeNibbleBytes(data, bufferSize, (WaveFile.ChannelMixMode)mixMode, out sampleRate);
        }
        /// <summary>
        /// Converts WAVE audio file data from the specified stream to an 8-bit signed PCM stream.
        /// </summary>
        /// <param name="streamIn">The stream to data to convert to PCM, the data must be a WAV audio file.</param>
        /// <param name="bufferSize">The size of the buffer used for the conversion.</param>
        /// <param name="disposeStreamIn">True to dispose the source stream after the conversion.</param>
        /// <param name="mixMode">When converting to mono sample mode, tells how to mix the stereo sample.</param>
        /// <param name="sampleRate">Receives the sample rate of the wave data.</param>
        /// <returns>A stream with the converted PCM data.</returns>
        public static MemoryStream ConvertWaveFileTo8BitSignedPCM(Stream streamIn, int bufferSize, bool disposeStreamIn, ChannelMode mixMode, out uint sampleRate)
        {
            return PcmConverter.DecodeStream(streamIn, bufferSize, disposeStreamIn, (WaveFile.ChannelMixMode)mixMode, out sampleRate);
        }
        /// <summary>
        /// Converts WAVE audio file data from the specified stream to a 4-bit signed PCM stream.
        /// </summary>
        /// <param name="streamIn">The stream to data to convert to PCM, the data must be a WAV audio file.</param>
        /// <param name="bufferSize">The size of the buffer used for the conversion.</param>
        /// <param name="disposeStreamIn">True to dispose the source stream after the conversion.</param>
        /// <param name="mixMode">When converting to mono sample mode, tells how to mix the stereo sample.</param>
        /// <param name="sampleRate">Receives the sample rate of the wave data.</param>
        /// <returns>A stream with the converted PCM data.</returns>
        public static MemoryStream ConvertWaveFileTo4BitSignedPCM(Stream streamIn, int bufferSize, bool disposeStreamIn, ChannelMode mixMode, out uint sampleRate)
        {
            return PcmConverter.DecodeNibbleStream(streamIn, bufferSize, disposeStreamIn, (WaveFile.ChannelMixMode)mixMode, out sampleRate);
        }
        /// <summary>
        /// Converts 8-bit signed PCM stream binary data to a 4-bit signed PCM stream.
        /// </summary>
        /// <param name="streamIn">The Stream which data to convert.</param>
        /// <param name="streamOut">The Stream the converted data is written to.</param>
        /// <param name="bufferSize">The size of the buffer used for the conversion.</param>
        /// <param name="disposeStreamIn">True to dispose the source stream after the conversion.</param>
        public static void Convert8BitSignedPCMTo4BitSignedPCM(Stream streamIn, Stream streamOut, int bufferSize, bool disposeStreamIn)
        {
            // Each 4-bit output sample comes from one 8-bit input sample, so the output holds half
            // as many bytes as the input, rounded as PackNibbles does.
            PcmConverter.PackNibbles(streamIn, streamOut, bufferSize, disposeStreamIn);
        }
        /// <summary>
        /// Converts 8-bit signed PCM binary data to a 4-bit signed PCM stream.
        /// </summary>
        /// <param name="lbData">The 8-bit signed PCM data to convert.</param>
        /// <returns>A stream with the converted PCM data.</returns>
        public static MemoryStream Convert8BitSignedPCMTo4BitSignedPCM(byte[] lbData)
        {
            return PcmConverter.PackBytes(lbData);
        }
        /// <summary>
        /// Converts 8-bit signed PCM stream binary data to a 4-bit signed PCM stream.
        /// </summary>
        /// <param name="streamIn">The Stream which data to convert.</param>
        /// <param name="bufferSize">The size of the buffer used for the conversion.</param>
        /// <param name="disposeStreamIn">True to dispose the source stream after the conversion.</param>
        /// <returns>A stream with the converted PCM data.</returns>
        public static MemoryStream Convert8BitSignedPCMTo4BitSignedPCM(Stream streamIn, int bufferSize, bool disposeStreamIn)
        {
            return PcmConverter.PackStream(streamIn, bufferSize, disposeStreamIn);
        }
        /// <summary>
        /// Draws the specified Wiimote on the specified graphics context and rectangle.
        /// </summary>
        /// <param name="id">The ID of the Wiimote to draw.</param>
        /// <param name="graphics">The graphics buffer to draw the Wiimote on.</param>
        /// <param name="rect">The rectangle to stretch the wiimote image to.</param>
        /// <returns>True if the Wiimote was found or false if the Wiimote doesn't exist</returns>
        public bool DrawWiimote(int id, Graphics graphics, Rectangle rect)
        {
            // The indexer is evaluated twice below, which makes two separate lookups. The drawn
            // Data and DeviceInfo may come from different snapshots if the state updates in
            // between.
            if (WiimoteExists(id))
            {
                WiimoteOverlayRenderer.DrawWiimoteState(graphics, rect, this[id].Data, this[id].DeviceInfo);
                return true;
            }
            else
                return false;
        }
        #region Properties
        /// <summary>Gets the number of wiimotes available on the server.</summary>
        public int WiimotesAvailable { get { return this.manager.GetWiimoteCount(); } }
        /// <summary>Gets a list containing all wiimotes connected to the server.</summary>
        public List<WiimoteInfo> WiimoteList { get { return this.manager.GetWiimoteList(); } }
        /// <summary>Gets the wiimote information from the wiimote id.</summary>
        public WiimoteInfo this[int id] { get { return this.manager.GetWiimote(id); } }
        /// <summary>Gets a value indicating whether this instance is connected to the server.</summary>
        public bool IsConnected { get { return this.manager.IsConnected(); } }
        /// <summary>Gets the version of the server.</summary>
        public Version ServerVersion { get { return this.manager.GetServerVersion(); } }
        #endregion

        /// <summary>
        /// This is the client assembly's version, kept separate from ServerVersion.
        /// </summary>
        internal static Version GetLibraryVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>Defines how the channels are mixed when converting to mono.</summary>
        public enum ChannelMode
        {
            /// <summary>Channel is mixed left.</summary>
            Left,
            /// <summary>Channel is mixed right.</summary>
            Right,
            /// <summary>Channel is mixed left and right.</summary>
            Mix
        }
    }
}
