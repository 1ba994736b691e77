using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WiiMouseUtils.WiimotesPipedComm {
    /// <summary>Struct that holds Wiimote data.</summary>
    public static partial class WiimotesData
    {
        //
        //DO NOT REORDER OR MODIFY VARIABLES IN THIS CLASS, AS THIS WILL BREAK COMMUNICATION WITH THE SERVER
        //THE VARIABLES ORDER IS THE SAME AS IN THE SERVER
        //

        //NOTE: The unmanaged types MUST match the C++ counterparts on the server

        /// <summary>Width of the balance board in centimeters.</summary>
        public const float BalanceBoardWidthCMs = 43f;
        /// <summary>Depth of the balance board in centimeters.</summary>
        public const float BalanceBoardDepthCMs = 24f;

        /// <summary>
        /// Each struct is paired with a fixed numeric code, which is how one type is picked for
        /// each code. Keep the pairs unchanged and each code unique. The 100 range holds device and
        /// state records; the 200 range holds sound and command records.
        /// </summary>
        internal static void RegisterMessageTypes(TypeRegistry registry)
        {
            registry.Register(100u, typeof(VersionMessage));
            registry.Register(101u, typeof(WiimoteDeviceInfo));
            registry.Register(102u, typeof(WiimoteRemoved));
            registry.Register(103u, typeof(WiimoteData));
            registry.Register(200u, typeof(ReportingRequest));
            registry.Register(201u, typeof(LedStates));
            registry.Register(202u, typeof(RumbleCommand));
            registry.Register(203u, typeof(ToneCommand));
            registry.Register(204u, typeof(PlayPCMCommand));
            registry.Register(205u, typeof(PlayStopCommand));
            registry.Register(206u, typeof(SoundSampleData));
            registry.Register(207u, typeof(RemoveSoundCommand));
            registry.Register(208u, typeof(PlayPCMSoundCommand));
            registry.Register(209u, typeof(SoundDataHeader));
            registry.Register(210u, typeof(BalanceBoardCalibration));
            registry.Register(211u, typeof(MotionPlusEnable));
            registry.Register(212u, typeof(MotionPlusYawReset));
        }

        #region Wiimote data

        /// <summary>Struct that holds Wiimote data.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WiimoteData
        {
            /// <summary>
            /// Each bool here is marked U1 so it marshals as one byte. Without the attribute a bool
            /// marshals as a 4-byte Win32 BOOL, and the rest of the layout would shift by 3 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
	        public int ID;                       //ID of Wiimote represented by this data
            [MarshalAs(UnmanagedType.R4)]
	        public float BatteryLevel;           //battery level (100.0, 40.0, 10.0. 10.0f is EMPTY BATTERY)

            [MarshalAs(UnmanagedType.U1)]
            public bool HasWiimote;              //true if a Wiimote is connected

            //Wiimote LED state
            [MarshalAs(UnmanagedType.U1)]
            public bool WiimoteLed1;                  
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteLed2;				
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteLed3;
            [MarshalAs(UnmanagedType.U1)]
            public bool WiimoteLed4;

            //Wiimote Rumble
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteRumble;    //set to true to make Wiimote rumble

            //Wiimote buttons
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteButtonA;
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteButtonB;
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteButton1;
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteButton2;

            //Wiimote D-pad
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteDPadUp;
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteDPadDown;
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteDPadLeft;
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteDPadRight;

            //Wiimote plus and minus buttons
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteButtonPlus;
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteButtonMinus;

            //Wiimote Home button
            [MarshalAs(UnmanagedType.U1)]
	        public bool WiimoteButtonHome;

            //Wiimote accelerometer, in return a 3d vector [-1.0 - 1.0] representing the tilt on each axis
            [MarshalAs(UnmanagedType.R4)]
	        public float WiimoteAccelX;              
            [MarshalAs(UnmanagedType.R4)]
	        public float WiimoteAccelY;
            [MarshalAs(UnmanagedType.R4)]
	        public float WiimoteAccelZ;

            //Wiimote IR 2D position [0.0 - 1.0f] if it's on the screen
            [MarshalAs(UnmanagedType.R4)]
	        public float WiimotePointerX;
            [MarshalAs(UnmanagedType.R4)]
	        public float WiimotePointerY;
            [MarshalAs(UnmanagedType.R4)]
	        public float WiimotePointerRotation;

            //IR dots
            public IRSensor WiimoteIRSensor1;	
	        public IRSensor WiimoteIRSensor2;
            public IRSensor WiimoteIRSensor3;
            public IRSensor WiimoteIRSensor4;

            [MarshalAs(UnmanagedType.I4)]
	        public int WiimoteSoundsRunning;	//number of sounds currently running on the Wiimote

            //Wiimote motion plus

            [MarshalAs(UnmanagedType.U1)]
	        public bool MotionPlusActive;
            [MarshalAs(UnmanagedType.U1)]
	        public bool MotionPlusEnableIfAvailable;
            [MarshalAs(UnmanagedType.U1)]
	        public bool MotionPlusBuiltIn;
            [MarshalAs(UnmanagedType.U1)]
	        public bool MotionPlusAvailable;
	
            /// <summary>
            /// An enum field marshals as its underlying int, so this takes 4 bytes.
            /// </summary>
            public CalibratingType MotionPlusCalibrating;
            [MarshalAs(UnmanagedType.U1)]
	        public bool MotionPlusIsCalibrating;

	        /// <summary>
	        /// The three floats in one declaration keep their order in the layout: Yaw, then Pitch,
	        /// then Roll.
	        /// </summary>
	        public float MotionPlusYaw, MotionPlusPitch, MotionPlusRoll;	//in degrees
	        public float MotionPlusPointerX, MotionPlusPointerY, MotionPlusPointerZ; //2D position on screen from the motionplus tilt
            /// <summary>
            /// This is sixteen floats inline (64 bytes), in row order M11 to M44.
            /// </summary>
            public Matrix4F MotionPlusRotationMatrix;

            //Nunchuk
            [MarshalAs(UnmanagedType.U1)]
	        public bool HasNunchuk;

            [MarshalAs(UnmanagedType.U1)]
	        public bool NunchukButtonZ;
            [MarshalAs(UnmanagedType.U1)]
	        public bool NunchukButtonC;

            //Stick value [-1.0 - 1.0]
	        public float NunchukStickX, NunchukStickY;
	        //Accelerometer value, in return a 3d vector [-1.0 - 1.0] representing the tilt on each axis
            public float NunchukAccelX, NunchukAccelY, NunchukAccelZ;

	        //Balance Board
            [MarshalAs(UnmanagedType.U1)]
	        public bool HasBalanceBoard;
            [MarshalAs(UnmanagedType.U1)]
	        public bool BalanceBoardCalibrating; //if calibrating BalanceBoardKg is not valid
            /// <summary>
            /// Only read this while BalanceBoardCalibrating is false.
            /// </summary>
            public float BalanceBoardKg;
            [MarshalAs(UnmanagedType.U1)]
	        public bool BalanceBoardButton;
            [MarshalAs(UnmanagedType.U1)]
	        public bool BalanceBoardLed;
	        /// <summary>
	        /// The four corner values are listed in the order the other side writes them. Top and
	        /// bottom are relative to the board's 43 x 24 cm footprint.
	        /// </summary>
	        public float BalanceBoardKgTopLeftKg;	//kg on corners of the board
            public float BalanceBoardKgTopRightKg;
	        public float BalanceBoardKgBottomLeftKg;
	        public float BalanceBoardKgBottomRightKg;
	        public float BalanceBoardCenterOfGravityX;
	        public float BalanceBoardCenterOfGravityY;

        	
	        //Classic Controller
            [MarshalAs(UnmanagedType.U1)]
	        public bool HasClassicController;

	        //Buttons
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonA;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonB;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonX;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonY;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonL;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonR;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonZl;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonZr;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButton1;
            [MarshalAs(UnmanagedType.U1)]
            public bool ClassicControllerButton2;

            //DPad
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerDPadUp;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerDPadDown;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerDPadLeft;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerDPadRight;

            //Plus & Minus
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonPlus;
            [MarshalAs(UnmanagedType.U1)]
	        public bool ClassicControllerButtonMinus;
	
            //Home
            [MarshalAs(UnmanagedType.U1)]
            public bool ClassicControllerButtonHome;

            //Sticks [-1 - 1]
	        public float ClassicControllerLeftStickX, ClassicControllerLeftStickY;
	        public float ClassicControllerRightStickX, ClassicControllerRightStickY;

	        //Analog triggers

	        public float ClassicControllerL;	   //[0.0 - 1.0]
	        public float ClassicControllerR;	   //[0.0 - 1.0]
        };

        #endregion

        #region WiimoteInfo
        
        /// <summary>
        /// This is the per-device record received alongside WiimoteData. It uses the same Pack = 1
        /// and U1 rules.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WiimoteDeviceInfo
        {
            [MarshalAs(UnmanagedType.I4)]
            public int ID;
            [MarshalAs(UnmanagedType.U1)]
            public bool Available;                                  //true if wiimote is available
            /// <summary>
            /// ByValTStr reserves a fixed inline block of 256 characters, so the struct size does
            /// not depend on the path length. Longer paths are truncated to fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string HIDDevicePath;                            //HID device path for the wiimote
            [MarshalAs(UnmanagedType.R4)]
            public float BatteryLevel;                              //see WiimoteData

            //Wiimote extensions available
            [MarshalAs(UnmanagedType.U1)]
            public bool HasWiimote;
            [MarshalAs(UnmanagedType.U1)]
            public bool MotionPlusActive;
            [MarshalAs(UnmanagedType.U1)]
            public bool HasNunchuk;
            [MarshalAs(UnmanagedType.U1)]
            public bool HasClassicController;
            [MarshalAs(UnmanagedType.U1)]
            public bool HasBalanceBoard;
        };
        #endregion

        #region WiimoteSound

        /// <summary>PCM sample format of raw sound data.</summary>
        public enum SampleMode
        {
            /// <summary>
            /// The numeric value is what crosses the pipe: PCM4Bit = 0 and PCM8Bit = 1. Reordering
            /// these members changes what the server receives.
            /// </summary>
            PCM4Bit,        
            PCM8Bit
        }

        /// <summary>Defines how a sound is played when other sounds are playing.</summary>
        public enum PlayMode 
        { 
            /// <summary>Adds to the play queue, will play this sound after currently playing sounds</summary>
            Queue,  
            /// <summary>Stops all sounds on the Wiimote and play this sound right away</summary>
            StopAllAndPlay, 
            /// <summary>Don't play the sound if any other sounds are playing</summary>
            DontPlay 
        };

        /// <summary>What a ReportingRequest asks of the Wiimote: a single update, or continuous reporting on or off.</summary>
        internal enum ContinuousReporting
        {
            None,
            Enable,
            Disable
        }

        #endregion

        #region Wiimote related classes

        /// <summary>Defines the current calibration process state of the wiimote</summary>
        public enum CalibratingType
        {
            /// <summary>Not calibrating</summary>
            NotCalibrating = 0,   
            /// <summary>Calibration is in progress</summary>
            Calibrating,     
            /// <summary>Calibration completed</summary>
            CalibrationDone
        }

        /// <summary>
        /// This record is 10 bytes: a bool (1), a byte (1) and a PointF (8). Pack = 1 keeps PointF
        /// unaligned, right after Size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IRSensor
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool Found;		       //if IR sensor was found and the data is valid

            public byte Size;		   //Size of the IR spot
            /// <summary>
            /// Both coordinates run from 0.0 to 1.0 and are only meaningful when Found is true.
            /// </summary>
            public PointF Location;    //X, Y [0.0 - 1.0] location
        };

        #endregion

        #region Other classes

        /// <summary>
        /// This struct has no StructLayout attribute, so it gets the default sequential layout for
        /// C# structs. That puts its 16 floats in declaration order.
        /// </summary>
        public struct Matrix4F
        {
            public float M11;
            public float M12;
            public float M13;
            public float M14;
            public float M21;
            public float M22;
            public float M23;
            public float M24;
            public float M31;
            public float M32;
            public float M33;
            public float M34;
            public float M41;
            public float M42;
            public float M43;
            public float M44;

            /// <summary>
            /// This copies another matrix-shaped object through an unmanaged buffer, reinterpreting
            /// its bytes as Matrix4F. The source must have the same 64-byte float layout.
            /// </summary>
            internal static Matrix4F FromObject(object obj)
            {
                IntPtr p = MarshalHelper.MarshalObjectToIntPtr(obj);
                Matrix4F mat = (Matrix4F)MarshalHelper.MarshalIntPtrToObject(p, typeof(Matrix4F));
                // The buffer is released once the copy back has been made.
                Marshal.FreeHGlobal(p);
                return mat;
            }
            /// <summary>
            /// This is the reverse of FromObject: the target type must share the 16-float layout,
            /// or the fields come out misaligned.
            /// </summary>
            internal static object ToObject(Matrix4F mat, Type type)
            {
                IntPtr p = MarshalHelper.MarshalObjectToIntPtr(mat);
                object obj = MarshalHelper.MarshalIntPtrToObject(p, type);
                Marshal.FreeHGlobal(p);
                return obj;
            }
        }
        #endregion

        #region internal structures

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct WiimoteRemoved
        {
            //DO NOT CHANGE THIS STRUCTURE, IT WILL BREAK COMMUNICATION WITH THE SERVER

            internal int ID;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct MotionPlusYawReset
        {
            /// <summary>
            /// At Pack = 1 this is an int followed by a float, 8 bytes in total.
            /// </summary>
            internal int Id;
            internal float YawDegrees;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct ReportingRequest
        {
            internal int Id;
            internal ContinuousReporting Continuous;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct BalanceBoardCalibration
        {
            internal int Id;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct LedStates
        {
            /// <summary>
            /// The id and the four single-byte flags are sent together. The struct is 8 bytes: 4
            /// for the id plus 4 for the flags.
            /// </summary>
            internal int Id;

            [MarshalAs(UnmanagedType.U1)]
            internal bool Led1;
            [MarshalAs(UnmanagedType.U1)]
            internal bool Led2;
            [MarshalAs(UnmanagedType.U1)]
            internal bool Led3;
            [MarshalAs(UnmanagedType.U1)]
            internal bool Led4;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct RumbleCommand
        {
            internal int Id;
            [MarshalAs(UnmanagedType.U1)]
            internal bool Enabled;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct ToneCommand
        {
            //DO NOT CHANGE THIS STRUCTURE, IT WILL BREAK COMMUNICATION WITH THE SERVER
	
            internal int Id;
            internal float Frequency;
            internal float Volume;
            /// <summary>
            /// This single byte sits between Volume and Length. With Pack = 1, Length starts at
            /// offset 13, not 16.
            /// </summary>
            internal byte Shape;
            internal int Length;
            /// <summary>
            /// PlayMode marshals as an int: Queue = 0, StopAllAndPlay = 1, DontPlay = 2.
            /// </summary>
            internal PlayMode Mode;
            internal int DontPlayWaitMS;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct RemoveSoundCommand
        {
            internal int SoundIndex;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct VersionMessage
        {
            internal byte Type;
            /// <summary>
            /// This is a fixed 128-byte opaque block. Only its first int is named, and the rest is
            /// reached through raw memory.
            /// </summary>
            internal PacketBlock Payload;
            internal uint ProcessHandle;
            internal int Major;
            internal int Minor;
            internal int Build;
            internal int Revision;

            /// <summary>
            /// Size = 128 forces the block's size whatever fields it declares. UnsafeValueType
            /// marks it as a fixed buffer.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 128)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct PacketBlock
            {
                public int Data;
            };
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct PlayPCMSoundCommand
        {
            internal int Id;
            internal int Index;
            internal float SampleRate;
            internal float Volume;
            internal PlayMode Mode;
            internal int DontPlayWaitMS;
            internal uint Loop;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct PlayStopCommand
        {
            internal int Id;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SoundDataHeader
        {
            internal int Id;
            internal float Rate;
            internal int Length;
            internal SampleMode Mode;
            /// <summary>
            /// IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so the size of this
            /// struct depends on process bitness.
            /// </summary>
            internal IntPtr Buffer;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct PlayPCMCommand
        {
            internal int Id;
            internal float SampleRate;
            internal float Volume;
            internal SampleMode Mode;
            /// <summary>
            /// This is a fixed 1024-character inline name field. Longer names are truncated.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            internal string Name;
            internal PlayMode Playback;
            internal int DontPlayWaitMS;
            internal uint Loop;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct MotionPlusEnable
        {
            internal int Id;

            [MarshalAs(UnmanagedType.U1)]
            internal bool Enabled;
        };

        /// <summary>Has to match structure read on the server or we get invalid reads/writes.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SoundSampleData
        {
            //DO NOT CHANGE THIS STRUCTURE, IT WILL BREAK COMMUNICATION WITH THE SERVER

            internal int Id;
            internal float Rate;
            internal int ChunkIndex;
            internal int TotalLength;
            internal int ChunkLength;
            internal SampleMode Format;
            internal SampleBlock Block;

            /// <summary>
            /// This forces a 512-byte inline sample area; only the first byte is named.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 512)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct SampleBlock
            {
                public byte Sample;
            };
        };
        #endregion
    }
}
