/*
 * Plays sound files through DirectSound by driving one secondary buffer with a small state machine
 * of NULL, Stopped, Paused and Playing. The constructor opens the first enumerated output device,
 * binds it to the application's main window and prepares a shared buffer description, and records
 * success in init. SetPlayParameters, Play, Resume, Stop and Pause all return false while init is
 * false. Callers load a file with SetPlayParameters before Play, then move between states with
 * Pause, Resume and Stop, and each method reports through its return value whether the transition
 * happened. Exceptions in the transport methods are passed to OnPlayerError when a handler is
 * attached.
 */
using System;
using Microsoft.DirectX.DirectSound;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Windows.Interop;
using System.Runtime.CompilerServices;

namespace DSoundRecord
{
    internal class SoundPlayer
    {
        private delegate void PlayerErrorEvent(PlayerErrorEventArgs e);
        private event PlayerErrorEvent OnPlayerError;
        /// <summary>
        /// Current transport state. As an enum field it starts at NULL, its first member, and it is
        /// changed by the transport methods, the State setter and the finalizer.
        /// </summary>
        private PlayerStates state;
        private string CurrentSong = string.Empty;
        private string filename = string.Empty;
        private DevicesCollection devList;
        public Microsoft.DirectX.DirectSound.Device dSound;
        private BufferDescription bufferDesc;
        public SecondaryBuffer sound;
        /// <summary>
        /// True only when InitializePlayModule finished without an exception.
        /// </summary>
        private bool init;
        public string Filename
        {
            get{return filename;}
            set{filename = value;}
        }
        internal PlayerStates State{
                 get{ return state;}
                 set{ state = value;}  
        }
        public enum PlayerStates
        {
            NULL,
            Stopped,
            Paused,
            Playing
        }
        internal class PlayerErrorEventArgs : EventArgs
        {
            public string ErrorMsg;
            public PlayerStates StateNum;
            public PlayerErrorEventArgs(PlayerStates AStateNum, string error)
            {
                StateNum = AStateNum;
                ErrorMsg = error;
            }
        }
        public SoundPlayer()
        {
            init = InitializePlayModule();
        }
        ~SoundPlayer()
        {
            init = false;
            state = PlayerStates.NULL;
        }
        /// <summary>
        /// Takes the first entry of the DirectSound device list and sets Priority cooperative level
        /// on the Win32 handle of the WPF main window. The window must already have a presentation
        /// source, otherwise source is null and reading Handle throws. An empty device list also
        /// throws, and both cases end in the message box and a false result.
        /// </summary>
        private bool InitializePlayModule()
        {
            try
            {
                devList = new DevicesCollection();
                dSound = new Microsoft.DirectX.DirectSound.Device(devList[0].DriverGuid);
                Window mainWindow = System.Windows.Application.Current.MainWindow;
                HwndSource source = PresentationSource.FromVisual(mainWindow) as HwndSource;
                IntPtr windowHandler = source.Handle;
                dSound.SetCooperativeLevel(windowHandler, CooperativeLevel.Priority);
                bufferDesc = new BufferDescription();
                // The description enables effects, frequency, pan and volume control, and
                // GlobalFocus lets the buffer stay audible while another application has focus.
                bufferDesc.Flags = BufferDescriptionFlags.ControlEffects | BufferDescriptionFlags.ControlFrequency |
                BufferDescriptionFlags.ControlPan | BufferDescriptionFlags.ControlVolume |
                BufferDescriptionFlags.GlobalFocus;
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("初始化播放模块失败" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Filename is overwritten even when the load is refused. Any exception from building the
        /// buffer, such as an unreadable file, is swallowed and surfaces only as false.
        /// </summary>
        public bool SetPlayParameters(string temfileName)
        {
            if (!init)
                return false;
            Filename = temfileName;
            try
            {
                // A new buffer is loaded only when nothing is playing or paused; a buffer that
                // played to its end counts as stopped. Otherwise false is returned.
                if ((State == PlayerStates.NULL) || (State == PlayerStates.Stopped) ||
                    (State == PlayerStates.Playing && !sound.Status.Playing))
                {
                    sound = new SecondaryBuffer(Filename, bufferDesc, dSound);
                    return true;
                }
            }
            catch { }
            return false;

        }
        /// <summary>
        /// In NULL, Stopped or Playing the buffer restarts from iBeginPotion, so calling Play
        /// during playback seeks rather than failing. From Paused it defers to Resume, which keeps
        /// the paused position and ignores iBeginPotion. With BufferPlayFlags.Looping the buffer
        /// repeats until Stop or Pause.
        /// </summary>
        public bool Play(int iBeginPotion, BufferPlayFlags playFlags)
        { 
            if(!init)
                return false;
            try
            {
                switch (State)
                {
                    case PlayerStates.NULL:
                    case PlayerStates.Stopped:
                    case PlayerStates.Playing:
                        sound.SetCurrentPosition(iBeginPotion);
                        sound.Play(0, playFlags);
                        State = PlayerStates.Playing;
                        return true;
                    case PlayerStates.Paused:
                        return Resume(playFlags);

                }
            }
            catch (Exception e)
            {
                if (OnPlayerError != null)
                    OnPlayerError(new PlayerErrorEventArgs(State, "Play : " + e.Message));
            }
            return false;
        }
        /// <summary>
        /// Pause stops the buffer without rewinding it, so playing again here continues from where
        /// it halted. The 0 passed to Play is the priority argument, not a position.
        /// </summary>
        public bool Resume(BufferPlayFlags playFlags)
        {
             if(!init)
                return false;
             try
             {
                 if (State == PlayerStates.Paused)
                     {
                         sound.Play(0, playFlags);
                         State = PlayerStates.Playing;
                         return true;
                     }
             }
             catch (Exception e) { 
                if (OnPlayerError != null)
                    OnPlayerError(new PlayerErrorEventArgs(State, "Resume : " + e.Message));
             }
            return false;
        }
        /// <summary>
        /// Works from Playing or Paused. Rewinding the play cursor to 0 is what separates a stop
        /// from a pause, and in NULL or Stopped the method returns false.
        /// </summary>
        public bool Stop()
        {
             if(!init)
                return false;
        try
            {
                if ((State == PlayerStates.Playing) || (State == PlayerStates.Paused))
                {
                   sound.Stop();
                   sound.SetCurrentPosition(0);
                   State = PlayerStates.Stopped;
                   return true;
                }
            }
            catch (Exception e)
            {
                if (OnPlayerError != null)
                    OnPlayerError(new PlayerErrorEventArgs(State, "Stop : " + e.Message));
            }
            return false;
        }
        /// <summary>
        /// Only valid from Playing. The buffer halts but its position is left untouched so that
        /// Resume can continue from it.
        /// </summary>
        public bool Pause()
        {
             if(!init)
                return false;
             try
             {
                 if (State == PlayerStates.Playing)
                 {
                     sound.Stop();
                     State = PlayerStates.Paused;
                     return true;
                 }
             }
             catch (Exception e) { 
                     if (OnPlayerError != null)
                         OnPlayerError(new PlayerErrorEventArgs(State, "Pause : " + e.Message)); }
            return false;
        }
        

    }
}
