/*
 * Base class for canvas tools. Each mouse and edit hook does nothing here, and the mouse hooks
 * return false, so a subclass overrides only the hooks it needs. SelectRectBitmap is one static
 * image shared by every tool.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using IDataObject = System.Windows.IDataObject;
using DataFormats = System.Windows.DataFormats;
using Point = System.Windows.Point;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;

namespace DiaryNameSpace
{
    public class Tool
    {
        // -------------Fields----------------
        public static WriteableBitmap SelectRectBitmap = null;//存储被剪切区域的图像资料
        /// <summary>
        /// Each pointer hook receives a position and returns false in this base class.
        /// </summary>
        public virtual bool OnDown(Point pt)
        {
            return false;
        }

        public virtual bool OnMove(Point pt)
        {
            return false;
        }

        public virtual bool OnUp(Point pt)
        {
            return false;
        }

        public virtual bool OnRightDown(Point pt)
        {
            return false;
        }

        public virtual bool OnLostMouseCapture()
        {
            return false;
        }

        public virtual void OnColorChanged(Color color)
        {

        }

        public virtual void OnLayerChanged(int layer)
        {

        }

        public virtual void CutSelected()
        {
            // Clearing the static image affects every tool instance, not only this one.
            SelectRectBitmap = null;
        }

        public virtual void Clear()
        {

        }

        public virtual void Cancel()
        {

        }

        public virtual void SelectAll()
        {

        }


    }
}
