/*
 * Represents one Wiimote, identified by the ID it was created with. Every control and settings
 * request is forwarded to the linked WiimoteManager together with that ID. DeviceInfo and Data
 * start as fresh objects in public fields. Internal Mark methods raise the validity and extension
 * flags, which callers read through the read-only properties.
 */
using System;

namespace WiiMouseUtils.WiimotesPipedComm
{
    public class WiimoteInfo
    {
        /// <summary>
        /// Every command method calls through this manager. It is assigned only in the constructor,
        /// and a null manager makes each command method throw NullReferenceException.
        /// </summary>
        internal WiimoteManager Link;

        // set once in the constructor
        protected int WiimoteId;

        // various states
        protected bool mbExtensionChanged;
        protected bool mbDeviceInfoValid;
        protected bool mbDataValid;

        //DEVICE INFO VARIABLES	
        public WiimotesData.WiimoteDeviceInfo DeviceInfo;

        //Wiimote DATA VARIABLES
        public WiimotesData.WiimoteData Data;

        /// <summary>
        /// Both validity flags start false and the extension flag starts true, so
        /// IsExtensionChanged returns true from the moment the object exists.
        /// </summary>
        internal WiimoteInfo(WiimoteManager wmc, int iID)
        {
            Link = wmc;
            WiimoteId = iID;
            mbDeviceInfoValid = false;
            mbDataValid = false;
            mbExtensionChanged = true;
            DeviceInfo = new WiimotesData.WiimoteDeviceInfo();
            Data = new WiimotesData.WiimoteData();
        }

        #region "Wiimotes Controls"
        /// <summary>
        /// Each command here only forwards its arguments along with this Wiimote's ID, and no
        /// argument is checked in this class.
        /// </summary>
        public void SetContinuous(bool enable)
        {
            Link.SendContinuousReporting(WiimoteId, enable);
        }

        public void SetMotionPlusEnableDisable(bool enable)
        {
            Link.SendMotionPlusEnable(WiimoteId, enable);
        }

        public void ResetMPYawPositionUsingAccel(float yawDegrees)
        {
            Link.SendMotionPlusYawReset(WiimoteId, yawDegrees);
        }

        public void CalibrateBalanceBoard()
        {
            Link.SendBalanceBoardCalibration(WiimoteId);
        }

        public void RequestSingleUpdate()
        {
            Link.SendSingleUpdateRequest(WiimoteId);
        }

        public void PlayPCM(WiimotesData.SampleMode sampleMode, float sampleRate, float vol, String filename, WiimotesData.PlayMode playMode, int dontPlayWaitMS, uint loop)
        {
            Link.SendPlayPCM(WiimoteId, sampleMode, sampleRate, vol, filename, playMode, dontPlayWaitMS, loop);
        }

        /// <summary>
        /// Returns the result reported by the manager's TrySendPlayPCMSound.
        /// </summary>
        public bool PlayPCMSound(float sampleRate, float vol, String soundName, WiimotesData.PlayMode playMode, int dontPlayWaitMS, uint loop)
        {
            return Link.TrySendPlayPCMSound(WiimoteId, sampleRate, vol, soundName, playMode, dontPlayWaitMS, loop);
        }

        public void PlayStop()
        {
            Link.SendPlayStop(WiimoteId);
        }

        public void PlayTone(float freq, float vol, byte shape, int length, WiimotesData.PlayMode playMode, int dontPlayWaitMS)
        {
            Link.SendTone(WiimoteId, freq, vol, shape, length, playMode, dontPlayWaitMS);
        }

        #endregion

        #region "Settings"
        public void ChangeWiimoteLEDs(bool led1, bool led2, bool led3, bool led4)
        {
            Link.SendLeds(WiimoteId, led1, led2, led3, led4);
        }

        public void ChangeWiimoteRumble(bool rumble)
        {
            Link.SendRumble(WiimoteId, rumble);
        }
        #endregion

        #region "Internal Set & Get State"
        /// <summary>
        /// The flags are only raised here and nothing in this class lowers them again, so once
        /// DataValid is true it stays true for this object.
        /// </summary>
        internal void MarkExtensionChanged()
        {
            mbExtensionChanged = true;
        }

        internal void MarkDeviceInfoValid()
        {
            mbDeviceInfoValid = true;
        }

        internal void MarkDataValid()
        {
            mbDataValid = true;
        }

        internal bool IsExtensionChanged()
        {
            return mbExtensionChanged;
        }
        #endregion

        #region "Get Set Public Properties"
        /// <summary>
        /// Read-only; the value is the ID given to the constructor.
        /// </summary>
        public int ID
        {
            get
            {
                return WiimoteId;
            }
        }

        public bool DeviceInfoValid
        {
            get
            {
                return mbDeviceInfoValid;
            }
        }

        public bool DataValid
        {
            get
            {
                return mbDataValid;
            }
        }
        #endregion
    }

}
