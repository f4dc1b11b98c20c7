/*
 * Builds WPF Cursor objects from .cur files embedded as application resources, one static getter
 * per tool or mouse state. Each getter resolves a pack URI through Application.GetResourceStream
 * and wraps the returned stream in a new Cursor, so every call yields a fresh instance and nothing
 * is cached between calls. A missing or misnamed resource fails only when its own getter is
 * called, not when the application starts.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace DiaryNameSpace
{
    /// <summary>
    /// Stateless; every member is static, so callers never need an instance.
    /// </summary>
    public class CursorFactory
    {
        public static Cursor GetPaintBucketToolCursor()
        {
            // The ",,," authority in a pack URI points at the application's own assembly, so each
            // .cur file must be compiled into it under the Cursors folder as a resource.
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/PaintBucketToolCursor.cur")).Stream);
        }

        public static Cursor GetTextToolCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/TextToolCursor.cur")).Stream);
        }

        public static Cursor GetGenericToolCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/GenericToolCursor.cur")).Stream);
        }

        /// <summary>
        /// The file name differs from the method name: this cursor loads
        /// MoveSelectionToolCursor.cur.
        /// </summary>
        public static Cursor GetMoveSelectionCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/MoveSelectionToolCursor.cur")).Stream);
        }

        public static Cursor GetRectangleToolCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/RectangleToolCursor.cur")).Stream);
        }
        public static Cursor GetPanToolCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/PanToolCursor.cur")).Stream);
        }
        /// <summary>
        /// Pressed-button variant of the pan cursor, loaded from its own file rather than derived
        /// from GetPanToolCursor.
        /// </summary>
        public static Cursor GetPanToolCursorMouseDown()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/PanToolCursorMouseDown.cur")).Stream);
        }
        public static Cursor GetLassoSelectToolCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/LassoSelectToolCursor.cur")).Stream);
        }
        public static Cursor GetPaintBrushToolCursorMouseDown()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/PaintBrushToolCursorMouseDown.cur")).Stream);
        }
        /// <summary>
        /// The file name differs from the method name: the pen cursor comes from
        /// PencilToolCursor.cur.
        /// </summary>
        public static Cursor GetPenCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/PencilToolCursor.cur")).Stream);
        }
        public static Cursor GetEraserCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/EraserToolCursor.cur")).Stream);
        }
        public static Cursor GetLineToolCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/LineToolCursor.cur")).Stream);
        }
        public static Cursor GetColorPickerToolCursor()
        {
            return new Cursor(
                Application.GetResourceStream(new Uri("pack://application:,,,/Cursors/ColorPickerToolCursor.cur")).Stream);
        }
    }
}
