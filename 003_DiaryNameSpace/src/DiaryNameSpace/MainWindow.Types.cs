/*
 * Declares the nested types of the partial MainWindow: a default preview image path, delegate
 * signatures for capture completion, stop handling and time-domain rendering, and two enums. One
 * enum names what the slider and player are bound to, the other names the window's recording,
 * playback and diary-editing states.
 */
namespace DiaryNameSpace
{
    using DShowNET;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Markup;

    public partial class MainWindow : Window, ISampleGrabberCB
    {
        /// <summary>
        /// Relative path, static and not readonly, so it can be reassigned at run time.
        /// </summary>
        public static string EditingPreviewName = "Images/DiaryFace.png";

        private delegate void CaptureDone();

        public delegate void OnStopDelegate(object sender, RoutedEventArgs e);

        /// <summary>
        /// The image control is passed by ref, so a target method may replace the caller's
        /// reference, not only draw into it.
        /// </summary>
        public delegate void RenderTimeDomainDelegate(ref System.Windows.Controls.Image pictureBox);

        internal enum SliderPlayerRelationShip
        {
            BgRecorder,
            FgRecorder,
            PlayPartWav,
            PlayWholeWav,
            NoRelationShip
        }

        private enum SoftWareState
        {
            Recording,
            PlayRecordWhole,
            PlayRecordPart,
            PlaySilder,
            NoDiarySelect,
            DiaryCannotEditWithRecord,
            DiaryCannotEditWithoutRecord,
            DiaryCanEditWithRecord,
            DiaryCanEditWithoutRecord
        }
    }
}
