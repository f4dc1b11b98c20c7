/*
 * Implements a WPF drawing toolbar control with six MagicButton groups (file, pen, others, eraser,
 * editor, text) placed on LayoutRoot, plus a circular color picker drawn on CanvColor. The picker
 * is made of concentric rings around CenterPoint. Left presses and drags in the outer or inner hue
 * ring sample a pixel from ColorImage, and those in the middle ring set alpha from the vertical
 * position. Both paths assign SelectedColor, which marks isdirty and refreshes the alpha gradient
 * and the preview swatch. The mouse handlers then raise SelectedColorChanged once and clear the
 * flag. MagicButtonClick lets handlers subscribe to MagicButton's routed event through this
 * control.
 */
namespace DiaryNameSpace
{
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;
    using System.Windows;
    using System.Windows.Ink;
    using System.Windows.Controls.Primitives;

    /// <summary> 画图小工具 </summary>
    public partial class DrawingControl : UserControl
    {
        # region define

        //event
        /// <summary> 魔法按钮 事件 </summary>
        public static readonly RoutedEvent MagicButtonClickEvent = MagicButton.MagicButtonClickEvent.AddOwner(typeof(DrawingControl));
        public event RoutedEventHandler MagicButtonClick
        {
            add { AddHandler(MagicButtonClickEvent, value); }
            remove { RemoveHandler(MagicButtonClickEvent, value); }
        }
        /// <summary>
        /// Bubbling event that the mouse handlers raise after isdirty was set. It is not raised at
        /// the moment of each color assignment.
        /// </summary>
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DrawingControl));
        public event RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        /// <summary>
        /// Raised only for right presses inside the outer hue ring. It samples no color and leaves
        /// the selection unchanged.
        /// </summary>
        public static readonly RoutedEvent ColorSelectRightClickEvent = EventManager.RegisterRoutedEvent("ColorSelectRightClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DrawingControl));
        public event RoutedEventHandler ColorSelectRightClick
        {
            add { AddHandler(ColorSelectRightClickEvent, value); }
            remove { RemoveHandler(ColorSelectRightClickEvent, value); }
        }

        /// <summary>
        /// Raised for every left press that lands in a hue ring or the alpha ring, before any
        /// SelectedColorChanged from the same press.
        /// </summary>
        public static readonly RoutedEvent ColorSelectLeftClickEvent = EventManager.RegisterRoutedEvent("ColorSelectLeftClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DrawingControl));
        public event RoutedEventHandler ColorSelectLeftClick
        {
            add { AddHandler(ColorSelectLeftClickEvent, value); }
            remove { RemoveHandler(ColorSelectLeftClickEvent, value); }
        }

        #endregion

        #region property

        //property 当前选中颜色
        private Color selectedColor = Colors.White;
        /// <summary> 获取当前选中颜色 </summary>
        public Color SelectedColor
        {
            get
            {
                return selectedColor;
            }
            // Private setter used by the picker. It always shows both marker ellipses, but only an
            // actual change sets isdirty and rebuilds the gradient and swatch, so sampling the
            // same pixel again raises nothing.
            private set
            {
                ellipsePixel1.Visibility = Visibility.Visible;
                ellipsePixel2.Visibility = Visibility.Visible;
                if (selectedColor != value)
                {
                    isdirty = true;
                    this.selectedColor = value;
                    CreateAlphaLinearBrush();
                    UpdateSelectColor();
                }

            }
        }
        //半透明颜色
        private Color FlattenOnWhite(Color color)
        {
            // Blends the color over opaque white by its alpha and returns an opaque color. With A
            // = 255 the channels are kept; with A = 0 each channel becomes (1 - 0) * 255 = 255,
            // which is white.
            double val = color.A / 255.0;
            return new Color { A = 255, B = (byte)(color.B * val + (1 - val) * 255), G = (byte)(color.G * val + (1 - val) * 255), R = (byte)(color.R * val + (1 - val) * 255) };
        }
        /// <summary> 设置颜色 </summary>
        public void SetSelectedColor(Color value)
        {
            // Unlike the private setter, an outside caller's value has no known position on the
            // rings, so both markers are hidden. isdirty is set but no event is raised here. The
            // next left press on CanvColor, even one outside every ring, announces the change.
            ellipsePixel1.Visibility = Visibility.Collapsed;
            ellipsePixel2.Visibility = Visibility.Collapsed;
            if (selectedColor != value)
            {
                isdirty = true;
                this.selectedColor = value;
                CreateAlphaLinearBrush();
                UpdateSelectColor();
            }
        }

        /// <summary>
        /// Set by any color change and consumed by the mouse handlers, which reset it and raise
        /// SelectedColorChanged at most once per press or move.
        /// </summary>
        bool isdirty = false;
        #endregion

        #region define

        /// <summary>
        /// Records the region in which the current left press began. A drag only updates that
        /// region, so dragging from a hue ring across the alpha ring does not change alpha.
        /// </summary>
        private enum downWhere { None, ColorArea, AlphaArea };
        private downWhere mouseDownWhere = downWhere.None;
        /// <summary>
        /// Ring radii in CanvColor pixels, from the outside in: hue ring 100 to 125, alpha ring 50
        /// to 95, inner hue ring 25 to 45. Comparisons are strict, so exact boundaries and the gaps
        /// between rings select nothing.
        /// </summary>
        private static int colorRingOuterRadius = 125;
        private static int colorRingInnerRadius = 100;
        private static int alphaRingOuterRadius = 95;
        private static int alphaRingInnerRadius = 50;
        private static int innerColorRingOuterRadius = 45;
        private static int innerColorRingInnerRadius = 25;
        /// <summary>
        /// (0, 125) puts the centre on the canvas's left edge at the height of the outer radius.
        /// Only the right half of the rings has positive X, and GetColor and getAlpha ignore X
        /// &lt;= 0.
        /// </summary>
        private Point CenterPoint = new Point(0, colorRingOuterRadius);

        private MagicButton theFileMagicButton = null;
        private MagicButton thePenMagicButton = null;
        private MagicButton theOthersMagicButton = null;
        private MagicButton theEraserMagicButton = null;
        private MagicButton theEditorMagicButton = null;
        private MagicButton theTextMagicButton = null;
        #endregion

        #region initial
        /// <summary>
        /// The button setup runs with null arguments right after InitializeComponent has created
        /// LayoutRoot, so the buttons exist once the constructor returns. The IsWorkEnable setter
        /// needs them to be non-null.
        /// </summary>
        public DrawingControl()
        {
            InitializeComponent();
            DrawingControl_Loaded(null, null);
        }

        //初始化魔法按钮
        private void DrawingControl_Loaded(object sender, RoutedEventArgs e)
        {
            //文件
            theFileMagicButton = new MagicButton("Images/File.png", this.getFileMagicButtonList());
            // Each button is anchored to the bottom-left and placed by its margin. Left margins go
            // -10, 42, 75, 75, 42, -10 and bottom margins fall from 240 to -34, which lays the
            // groups along an arc on the left side. ShowOnDisabled keeps tooltips visible while
            // IsWorkEnable has the buttons turned off.
            LayoutRoot.Children.Add(theFileMagicButton);
            theFileMagicButton.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            theFileMagicButton.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            theFileMagicButton.SetValue(MarginProperty, new Thickness(-10, 0, 0, 240));
            theFileMagicButton.ToolTip = "文件";
            ToolTipService.SetShowOnDisabled(theFileMagicButton, true);
            //铅笔
            thePenMagicButton = new MagicButton("Images/Pen.png", this.getPenMagicButtonList());
            LayoutRoot.Children.Add(thePenMagicButton);
            thePenMagicButton.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            thePenMagicButton.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            // 174 + 18 + 8 evaluates to a bottom margin of 200.
            thePenMagicButton.SetValue(MarginProperty, new Thickness(42, 0, 0, 174+18 + 8));
            thePenMagicButton.ToolTip = "笔刷(B)";
            ToolTipService.SetShowOnDisabled(thePenMagicButton, true);
            //荧光笔等
            theOthersMagicButton = new MagicButton("Images/Others.png", this.getOthersMagicButtonList());
            LayoutRoot.Children.Add(theOthersMagicButton);
            theOthersMagicButton.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            theOthersMagicButton.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            theOthersMagicButton.SetValue(MarginProperty, new Thickness(75, 0, 0, 135));
            theOthersMagicButton.ToolTip = "套索(M)";
            ToolTipService.SetShowOnDisabled(theOthersMagicButton, true);
            //橡皮等
            theEraserMagicButton = new MagicButton("Images/Eraser.png", this.getEraserMagicButtonList());
            LayoutRoot.Children.Add(theEraserMagicButton);
            theEraserMagicButton.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            theEraserMagicButton.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            theEraserMagicButton.SetValue(MarginProperty, new Thickness(75, 0, 0, 65));
            theEraserMagicButton.ToolTip = "橡皮(E)";
            ToolTipService.SetShowOnDisabled(theEraserMagicButton, true);
            //编辑
            theEditorMagicButton = new MagicButton("Images/Editor.png", this.getEditorMagicButtonList());
            LayoutRoot.Children.Add(theEditorMagicButton);
            theEditorMagicButton.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            theEditorMagicButton.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            theEditorMagicButton.SetValue(MarginProperty, new Thickness(42, 0, 0, 8));
            theEditorMagicButton.ToolTip = "编辑";
            ToolTipService.SetShowOnDisabled(theEditorMagicButton, true);
            //文字
            theTextMagicButton = new MagicButton("Images/Text.png", this.getTextMagicButtonList());
            LayoutRoot.Children.Add(theTextMagicButton);
            theTextMagicButton.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            theTextMagicButton.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            theTextMagicButton.SetValue(MarginProperty, new Thickness(-10, 0, 0, -34));
            theTextMagicButton.ToolTip = "文字输入(T)";
            ToolTipService.SetShowOnDisabled(theTextMagicButton, true);
        }
        #endregion

        //是否可用
        public bool IsWorkEnable
        {
            // Toggles every group except the file button, together with the color canvas. The file
            // commands therefore stay usable while drawing is disabled. The getter reads CanvColor
            // alone.
            set
            {
                thePenMagicButton.IsEnabled = value;
                theOthersMagicButton.IsEnabled = value;
                theEraserMagicButton.IsEnabled = value;
                theEditorMagicButton.IsEnabled = value;
                theTextMagicButton.IsEnabled = value;
                CanvColor.IsEnabled = value;

            }
            get
            {
                return this.CanvColor.IsEnabled;
            }
        }

        /// <summary> 左键按下取色 </summary>
        private void CanvColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int X, Y;
            double distance;
            Point point = Mouse.GetPosition(CanvColor);
            X = (int)point.X;
            Y = (int)(Mouse.GetPosition(CanvColor)).Y;

            // The distance from CenterPoint picks the region. A press at (110, 125) is 110 away,
            // inside the 100 to 125 hue ring. A press at (70, 125) is 70 away, inside the alpha
            // ring.
            distance = Math.Sqrt(Math.Pow(Y - CenterPoint.Y, 2) + Math.Pow(X - CenterPoint.X, 2));
            if (((distance > colorRingInnerRadius) && (distance < colorRingOuterRadius)) || ((distance > innerColorRingInnerRadius) && (distance < innerColorRingOuterRadius)))
            {
                this.mouseDownWhere = downWhere.ColorArea;
                // Capturing the mouse keeps MouseMove and MouseLeftButtonUp arriving at CanvColor
                // after the pointer leaves it, so the release that resets mouseDownWhere is still
                // received.
                this.CanvColor.CaptureMouse();
                GetColor(X, Y);
                this.RaiseEvent(new RoutedEventArgs(DrawingControl.ColorSelectLeftClickEvent));
            }
            else if ((distance > alphaRingInnerRadius) && (distance < alphaRingOuterRadius))
            {
                this.mouseDownWhere = downWhere.AlphaArea;
                this.CanvColor.CaptureMouse();
                getAlpha(X, Y);
                this.RaiseEvent(new RoutedEventArgs(DrawingControl.ColorSelectLeftClickEvent));
            }
            // Checked even when the press missed every ring, so a change made earlier through
            // SetSelectedColor is announced here.
            if (isdirty)
            {
                isdirty = false;
                this.RaiseEvent(new RoutedEventArgs(DrawingControl.SelectedColorChangedEvent));
            }
        }

        //光标滑动，获取颜色
        private void CanvColor_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves act only during a drag that began in a ring.
            if (this.mouseDownWhere == downWhere.None)
            {
                return;
            }
            int X, Y;
            double distance;
            Point point = Mouse.GetPosition(CanvColor);
            X = (int)point.X;
            Y = (int)(Mouse.GetPosition(CanvColor)).Y;

            distance = Math.Sqrt(Math.Pow(Y - CenterPoint.Y, 2) + Math.Pow(X - CenterPoint.X, 2));
            if (((distance > colorRingInnerRadius) && (distance < colorRingOuterRadius)) || ((distance > innerColorRingInnerRadius) && (distance < innerColorRingOuterRadius)))
            {
                // The pointer must be in the same kind of region the press started in. Leaving it
                // pauses updates until the pointer returns.
                if (this.mouseDownWhere == downWhere.ColorArea)
                {
                    GetColor(X, Y);
                }
            }
            else if ((distance > alphaRingInnerRadius) && (distance < alphaRingOuterRadius))
            {
                if (this.mouseDownWhere == downWhere.AlphaArea)
                {
                    getAlpha(X, Y);
                }
            }

            if (isdirty)
            {
                isdirty = false;
                this.RaiseEvent(new RoutedEventArgs(DrawingControl.SelectedColorChangedEvent));
            }

        }
        //光标抬起
        private void CanvColor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag and releases the capture taken by the left press.
            if (this.mouseDownWhere != downWhere.None)
            {
                this.mouseDownWhere = downWhere.None;
                this.CanvColor.ReleaseMouseCapture();
            }
        }
        private void CanvColor_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int X, Y;
            double distance;
            Point point = Mouse.GetPosition(CanvColor);
            X = (int)point.X;
            Y = (int)(Mouse.GetPosition(CanvColor)).Y;

            distance = Math.Sqrt(Math.Pow(Y - CenterPoint.Y, 2) + Math.Pow(X - CenterPoint.X, 2));
            // Only the outer hue ring is tested here. The inner hue ring and the alpha ring ignore
            // right presses.
            if ((distance > colorRingInnerRadius) && (distance < colorRingOuterRadius))
            {
                this.RaiseEvent(new RoutedEventArgs(DrawingControl.ColorSelectRightClickEvent));
            }
        }

        /// <summary> 取到颜色 </summary>
        private void GetColor(int X, int Y)
        {
            // X <= 0 lies left of the centre, outside the drawn half of the rings. Any exception
            // from cropping or from the later steps leaves the color and marker as they were.
            if (X <= 0)
            {
                return;
            }
            try
            {
                // Crops a single pixel of ColorImage. Canvas coordinates are used directly as
                // bitmap pixel coordinates.
                CroppedBitmap cropedBitmap = new CroppedBitmap(this.ColorImage.Source as BitmapSource, new Int32Rect(X, Y, 1, 1));//将位图剪裁（剪裁是指新位图的宽高比原位图的宽高要小）
                byte[] color = new byte[4];
                try
                {
                    // A stride of 4 holds one 32-bit pixel. If copying throws, the array stays
                    // zeroed and the result is black with the current alpha.
                    cropedBitmap.CopyPixels(color, 4, 0);//将裁剪的位图像素复制到给定大小的byte
                }
                catch (Exception)
                {
                }
                // The marker is placed 5 pixels up and left of the sampled point.
                this.ellipsePixel1.SetValue(Canvas.LeftProperty, (double)(X - 5));
                ellipsePixel1.SetValue(Canvas.TopProperty, (double)(Y - 5));
                this.CanvColor.InvalidateVisual();

                // Bytes are read in blue, green, red order, as in Bgra32. The current alpha is
                // kept, so only the hue channels come from the bitmap.
                this.SelectedColor = Color.FromArgb(selectedColor.A, color[2], color[1], color[0]);
            }
            catch (Exception)
            {
            }
        }

        /// <summary> 透明度选择 </summary>
        private void getAlpha(int X, int Y)
        {
            if (X <= 0)
            {
                return;
            }
            // Y maps linearly so that Y = 30 gives 0 and Y = 220 gives 255. For example, Y = 125
            // gives 255 * 95 / 190 = 127 with integer division. Results of 3 or less snap to 0 and
            // results of 252 or more snap to 255, which also catches values below 0 or above 255.
            int alpha = 255 * (Y - 30) / 190;
            if (alpha <= 3)
            {
                alpha = 0;
            }
            else if (alpha >= 252)
            {
                alpha = 255;
            }
            ellipsePixel2.SetValue(Canvas.LeftProperty, (double)(X - 5));
            ellipsePixel2.SetValue(Canvas.TopProperty, (double)(Y - 5));
            this.CanvColor.InvalidateVisual();


            // After the snapping above, alpha is within 0 to 255, so the byte cast keeps its
            // value. Red, green and blue are carried over unchanged.
            this.SelectedColor = Color.FromArgb((byte)alpha, selectedColor.R, selectedColor.G, selectedColor.B);
        }

        /// <summary>颜色选择控件的颜色填充换变画刷的渐变色</summary>
        private void CreateAlphaLinearBrush()
        {
            // In relative brush coordinates the gradient runs from fully transparent at (0,0), the
            // top, to opaque at (0,1), the bottom. This is the same direction as getAlpha, where a
            // larger Y gives a higher alpha.
            Color bottomColor = Color.FromArgb((byte)0, selectedColor.R, selectedColor.G, selectedColor.B);
            Color topColor = Color.FromArgb((byte)255, selectedColor.R, selectedColor.G, selectedColor.B);

            LinearGradientBrush linearBrush = new LinearGradientBrush(bottomColor, topColor, new Point(0, 0), new Point(0, 1));
            ColorAlpha.Fill = linearBrush;
        }

        /// <summary> 已经选中的颜色 </summary>
        private void UpdateSelectColor()
        {
            // A new brush is built on each change, and the swatch shows the color with its alpha.
            FinalColor.Fill = new SolidColorBrush(this.selectedColor);
            
        }

        /// <summary>
        /// Each MagicStruct carries a button name, an image path and a tooltip. The list order is
        /// the order handed to MagicButton.
        /// </summary>
        private List<MagicStruct> getFileMagicButtonList()
        {
            List<MagicStruct> theFileList = new List<MagicStruct>();
            //新建
            MagicStruct newFile = new MagicStruct();
            newFile.name = "FileNewBtn";
            newFile.face = "Images/FileNew.png";
            newFile.tooltip = "新建(ctrl+N)";
            theFileList.Add(newFile);
            //打开
            MagicStruct openFile = new MagicStruct();
            openFile.name = "FileOpenBtn";
            openFile.face = "Images/FileOpen.png";
            openFile.tooltip = "打开(ctrl+O)";
            theFileList.Add(openFile);
            //保存
            MagicStruct saveFile = new MagicStruct();
            saveFile.name = "FileSaveBtn";
            saveFile.face = "Images/FileSave.png";
            saveFile.tooltip = "保存(ctrl+S)";
            theFileList.Add(saveFile);
            //另存
            MagicStruct saveasFile = new MagicStruct();
            saveasFile.name = "FileSaveAsBtn";
            saveasFile.face = "Images/FileSaveAs.png";
            saveasFile.tooltip = "另存为(ctrl+shift+S)";
            theFileList.Add(saveasFile);
            return theFileList;
        }

        /// <summary>
        /// Four pen entries, built the same way as the file list.
        /// </summary>
        private List<MagicStruct> getPenMagicButtonList()
        {
            List<MagicStruct> thePenList = new List<MagicStruct>();
            //铅笔
            MagicStruct pen1 = new MagicStruct();
            pen1.name = "Pen1Btn";
            pen1.face = "Images/Pen1.png";
            pen1.tooltip = "铅笔(1)";
            thePenList.Add(pen1);
            //钢笔
            MagicStruct pen2 = new MagicStruct();
            pen2.name = "Pen2Btn";
            pen2.face = "Images/Pen2.png";
            pen2.tooltip = "钢笔(2)";
            thePenList.Add(pen2);
            //毛笔
            MagicStruct pen3 = new MagicStruct();
            pen3.name = "Pen3Btn";
            pen3.face = "Images/Pen3.png";
            pen3.tooltip = "毛笔(3)";
            thePenList.Add(pen3);
            //蜡笔
            MagicStruct pen4 = new MagicStruct();
            pen4.name = "Pen4Btn";
            pen4.face = "Images/Pen4.png";
            pen4.tooltip = "蜡笔(4)";
            thePenList.Add(pen4);
            return thePenList;
        }

        /// <summary>
        /// Two entries for the others button.
        /// </summary>
        private List<MagicStruct> getOthersMagicButtonList()
        {
            List<MagicStruct> theOthersList = new List<MagicStruct>();
            //多边形套索
            MagicStruct rope1 = new MagicStruct();
            rope1.name = "Rope1Btn";
            rope1.face = "Images/Rope1.png";
            rope1.tooltip = "多边形套索(5)";
            theOthersList.Add(rope1);
            //自由套索
            MagicStruct rope2 = new MagicStruct();
            rope2.name = "Rope2Btn";
            rope2.face = "Images/Rope2.png";
            rope2.tooltip = "自由套索(6)";
            theOthersList.Add(rope2);
            return theOthersList;
        }
        /// <summary>
        /// Two entries for the eraser button.
        /// </summary>
        private List<MagicStruct> getEraserMagicButtonList()
        {
            List<MagicStruct> theEraserList = new List<MagicStruct>();
            //软橡皮
            MagicStruct eraser1 = new MagicStruct();
            eraser1.name = "Eraser1Btn";
            eraser1.face = "Images/Eraser2.png";
            eraser1.tooltip = "软橡皮(7)";
            theEraserList.Add(eraser1);
            //硬橡皮
            MagicStruct eraser2 = new MagicStruct();
            eraser2.name = "Eraser2Btn";
            eraser2.face = "Images/Eraser1.png";
            eraser2.tooltip = "硬橡皮(8)";
            theEraserList.Add(eraser2);

            return theEraserList;
        }
        /// <summary>
        /// Four entries for the editor button.
        /// </summary>
        private List<MagicStruct> getEditorMagicButtonList()
        {
            List<MagicStruct> theEditorList = new List<MagicStruct>();
            //吸色管
            MagicStruct editor1 = new MagicStruct();
            editor1.name = "ColorPickerBtn";
            editor1.face = "Images/ColorPicker.png";
            editor1.tooltip = "吸色管(I)";
            theEditorList.Add(editor1);
            //油漆桶
            MagicStruct editor2 = new MagicStruct();
            editor2.name = "PaintBucketBtn";
            editor2.face = "Images/PaintBucket.png";
            editor2.tooltip = "油漆桶(G)";
            theEditorList.Add(editor2);
            //直线
            MagicStruct editor3 = new MagicStruct();
            editor3.name = "Setting1Btn";
            editor3.face = "Images/Setting1.png";
            editor3.tooltip = "直线工具(U)";
            theEditorList.Add(editor3);
            //插入图片
            MagicStruct editor4 = new MagicStruct();
            editor4.name = "Setting2Btn";
            editor4.face = "Images/Setting2.png";
            editor4.tooltip = "插入图片(ctrl+I)";
            theEditorList.Add(editor4);
            
            return theEditorList;
        }
        private List<MagicStruct> getTextMagicButtonList()
        {
            // Returns an empty list for the text button.
            List<MagicStruct> theTextList = new List<MagicStruct>();
            return theTextList;
        }
       


    }
}
