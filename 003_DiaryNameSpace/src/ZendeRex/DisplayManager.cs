/*
 * Makes one WPF Window or Image fill the primary screen and later puts it back as it was. Before
 * changing a control, SetAsFullScreen records that control's size and related settings, sets
 * IsFullSreen, and sets state to the kind of control. BackToOriginal reads state to choose which
 * restore method to run, and that method writes the saved values back. Asking for full screen on
 * one kind while the other kind is full screen first restores the other kind. Asking again for the
 * same kind while it is full screen does nothing, even if the control is a different one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZendeRex
{
    class DisplayManager
    {
        /// <summary>
        /// The field starts as WINDOWS, so calling BackToOriginal before any full-screen call runs
        /// the window branch on two empty lists: zero equals zero, the loop is skipped, and
        /// IsFullSreen is set to false.
        /// </summary>
        private enum State
        {
            WINDOWS = 1,
            IMAGE = 2
        }
        private State state = State.WINDOWS;

        private struct WindowDisplayParamter
        {
            public double Height;
            public double Width;
            public WindowStyle WindowStyle;
            public WindowState WindowState;
            public ResizeMode ResizeMode;
            public bool Topmost;
            public double Left;
            public double Top;
        }
        List<WindowDisplayParamter> winParaList = new List<WindowDisplayParamter>();
        List<Window> windows = new List<Window>();

        List<Image> images = new List<Image>();
        private struct ImageDisplayParameter
        {
            public double Width;
            public double Height;
        }
        List<ImageDisplayParameter> imageParaList = new List<ImageDisplayParameter>();
        

        bool IsFullSreen;

        /// <summary>
        /// After this runs, windows refers to the caller's list object without copying it, and
        /// winParaList holds one snapshot for each window in the same order, which the restore loop
        /// depends on.
        /// </summary>
        private void SaveOriginalParameter(List<Window> controls)
        {
            windows.Clear();
            windows = controls;
            winParaList.Clear();
            foreach(Window win in windows)
            {
                WindowDisplayParamter para = new WindowDisplayParamter();
                para.Height = win.Height;
                para.Width = win.Width;
                para.WindowStyle = win.WindowStyle;
                para.WindowState = win.WindowState;
                para.ResizeMode = win.ResizeMode;
                para.Topmost = win.Topmost;
                para.Left = win.Left;
                para.Top = win.Top;
                winParaList.Add(para);
            }
        }

        private void SaveOriginalParameter(List<Image> controls)
        {
            images.Clear();
            images = controls;
            imageParaList.Clear();
            foreach(Image img in images)
            {
                ImageDisplayParameter para = new ImageDisplayParameter();
                para.Height = img.Height;
                para.Width = img.Width;
                imageParaList.Add(para);
            }

        }

        /// <summary>
        /// After a restore, winParaList is empty but windows still holds its window. A second call
        /// then compares counts of 1 and 0 and returns without making any change.
        /// </summary>
        private void BackToOriginal_Windows()
        {
            if(windows == null)
            {
                return;
            }

            if(windows.Count != winParaList.Count)
            {
                return;
            }

            for(int i = 0;i<windows.Count;i++)
            {
                WindowDisplayParamter para = winParaList[i];
                windows[i].Height = para.Height;
                windows[i].Width = para.Width;
                windows[i].WindowStyle = para.WindowStyle;
                // WindowState is written after the size and before the position, which puts the
                // saved maximized or minimized state back along with the saved size.
                windows[i].WindowState = para.WindowState;
                windows[i].ResizeMode = para.ResizeMode;
                windows[i].Topmost = para.Topmost;
                windows[i].Left = para.Left;
                windows[i].Top = para.Top;
            }
            winParaList.Clear();
            IsFullSreen = false;
        }
        
        /// <summary>
        /// Width and Height saved from an image that had no explicit size are NaN, so writing them
        /// back returns the image to automatic sizing.
        /// </summary>
        private void BackToOriginal_Image()
        {
            
            if (images == null)
            {
                return;
            }

            if (images.Count != imageParaList.Count)
            {
                return;
            }
            for(int i = 0;i<images.Count;i++)
            {
                ImageDisplayParameter para = imageParaList[i];
                images[i].Height = para.Height;
                images[i].Width = para.Width;
            }
            imageParaList.Clear();
            IsFullSreen = false;
        }
        
        public void BackToOriginal()
        {
            switch(state)
            {
                case State.WINDOWS:
                    BackToOriginal_Windows();
                    break;
                case State.IMAGE:
                    BackToOriginal_Image();
                    break;
                default:
                    break;
            }
        }
        
        public void SetAsFullScreen(Window control)
        {
            // Full-screen requests are ignored only while a window is already full screen. If an
            // image is full screen, it is restored first so that its saved sizes are not lost.
            if(state == State.WINDOWS)
            {
                if (IsFullSreen)
                {
                    return;
                }
            }
            else
            {
                if(IsFullSreen)
                {
                    BackToOriginal();
                }
            }

            // The flag and state are set before the snapshot is taken. This is the only place that
            // marks a window as full screen.
            IsFullSreen = true;
            state = State.WINDOWS;
 
            List<Window> Wins = new List<Window>();
            Wins.Add(control);
            SaveOriginalParameter(Wins);
            // Setting the window to Normal first lets the position and size below take effect; a
            // maximized window would otherwise keep filling its screen.
            control.WindowState = WindowState.Normal;
            control.WindowStyle = WindowStyle.None;
            control.ResizeMode = ResizeMode.NoResize;
            control.Topmost = true;
            control.Left = 0.0;
            control.Top = 0.0;
            // This covers only the primary screen, measured in the same device-independent units
            // that Window sizes use.
            control.Width = SystemParameters.PrimaryScreenWidth;
            control.Height = SystemParameters.PrimaryScreenHeight;
        }
        
        public void SetAsFullScreen(Image control)
        {
            if (state == State.IMAGE)
            {
                if (IsFullSreen)
                {
                    return;
                }
            }
            else
            {
                if (IsFullSreen)
                {
                    BackToOriginal();
                }
            }
            IsFullSreen = true;
            state = State.IMAGE;
            // This local list hides the images field of the same name; SaveOriginalParameter then
            // points the field at this list.
            List<Image> images = new List<Image>();
            images.Add(control);
            SaveOriginalParameter(images);

            // Only Width and Height change, so the image is not moved, and its layout parent may
            // clip it to a smaller area.
            control.Width = SystemParameters.PrimaryScreenWidth;
            control.Height = SystemParameters.PrimaryScreenHeight;
        }
        
    }

    
}
