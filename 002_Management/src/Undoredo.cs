/*
 * Records edits to a Diary so they can be reverted and reapplied; the action constructors never
 * perform an edit themselves, and it is only carried out again by TurnToState on Redo. Most action
 * constructors capture what they need, save the Diary's dirty flag and mark it dirty. GoBack
 * reverts the edit and restores that flag, and TurnToState reapplies it; both return an index for
 * the caller to show. Undoredo keeps the newest action in currentState, apart from its two lists:
 * a Save call pushes currentState onto UndoStack, discards RedoStack and makes the new action
 * current, while UnDo and Redo move entries between the lists and currentState. The pixel actions
 * copy rectangles between full layer buffers and packed per-rectangle arrays at 4 bytes per pixel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace Management
{
    /// <summary>
    /// History entry for a frame that has been added at position: undo takes it out again, and redo
    /// puts the kept frame object back at the same index.
    /// </summary>
    public class PasteOrNewAction : DRATELIXState
    {
        Diary diary;
        /// <summary>
        /// The frame object returned by GetOneFrame, stored as is rather than through CloneFrame,
        /// so redo reinserts this object.
        /// </summary>
        Diary.OneFrame tmpFrame;

        public bool lastStateDirty;//上一帧的diary的dirty状态
        public bool lastDirtyFrame;//Redo时需要恢复新建帧的Dirty
        
        /// <summary>
        /// Expects the frame to already sit at position, which SaveNewPasteHistory checks with
        /// position &lt; Length; it saves the Diary's dirty flag and the frame's own isDirty before
        /// forcing both true.
        /// </summary>
        public PasteOrNewAction(Diary which, int position)
        {
            type = TYPE.PASTEORNEW;
            this.position = position;
            diary = which;
            this.lastStateDirty = diary.IsDirty;
            Diary.OneFrame frame = diary.GetOneFrame(position);
            frame.IsClear = false;
            lastDirtyFrame = frame.isDirty;
            frame.isDirty = true;
            this.tmpFrame = frame;
            diary.IsDirty = true;
        }

        ~PasteOrNewAction()
        {
            diary = null;
            tmpFrame = null;
        }

       
        //执行PasteOrNewAction
        public override int TurnToState()
        {
            // Redo puts the kept frame back at position, marks the Diary dirty and reports that
            // same position.
            this.diary.InsertOneFrame(tmpFrame, position);
            diary.IsDirty = true;
            return position;
        }



        //回退PasteOrNewAction
        public override int GoBack()
        {
            // Undo removes the frame at position and restores the Diary's earlier dirty flag. It
            // reports the index before position while that index is below the new Length,
            // otherwise -1; for example, position 3 with 3 frames left gives 2, and position 0
            // always gives -1.
            this.diary.RemoveFrameAt(position);
            diary.IsDirty = lastStateDirty;
            if (diary.Length > position - 1)
            {
                return position - 1;
            }
            else
            {
                return -1;
            }
        }
    }
    /// <summary>
    /// History entry for a frame that has been removed from position: it keeps a snapshot so that
    /// undo can insert the frame back.
    /// </summary>
    public class DeleteOrCutAction : DRATELIXState
    {
        Diary diary;
        Diary.OneFrame tmpFrame;

        public bool lastStateDirty;//上一帧的diary的dirty状态

        ~DeleteOrCutAction()
        {
            diary = null;
        }

        /// <summary>
        /// frameIdx and myTmpIndex are assigned after CloneFrame, so the snapshot carries the
        /// source's values for both whatever CloneFrame sets; the snapshot is then flagged both
        /// dirty and clear.
        /// </summary>
        public DeleteOrCutAction(Diary diary, int position, Diary.OneFrame delectOrCuttedFrame)
        {
            type = TYPE.DELETEORCUT;
            this.diary = diary;
            this.position = position;
            delectOrCuttedFrame.IsClear = false;
            this.lastStateDirty = diary.IsDirty;
            diary.IsDirty = true;

            this.tmpFrame = delectOrCuttedFrame.CloneFrame();
            this.tmpFrame.frameIdx = delectOrCuttedFrame.frameIdx;
            this.tmpFrame.myTmpIndex = delectOrCuttedFrame.myTmpIndex;
            this.tmpFrame.isDirty = true;
            this.tmpFrame.IsClear = true;
        }

        //执行DeleteOrCutAction
        public override int TurnToState()
        {
            // Redo removes the frame at position again and picks the index to show: position if a
            // frame still sits there, otherwise the one before it, never below 0. For example,
            // with 5 frames left, position 4 gives 4 and position 5 gives 4; with none left,
            // position 0 gives 0.
            diary.IsDirty = true;
            this.diary.RemoveFrameAt(position);
            if (diary.Length > position)
            {
                return position;
            }
            else
            {
                if (position - 1 <= 0)
                    return 0;
                else
                    return position - 1;
            }
        }



        //回退DeleteOrCutAction
        public override int GoBack()
        {
            // Undo inserts the snapshot back at position and restores the Diary's earlier dirty
            // flag.
            this.diary.InsertOneFrame(tmpFrame, position);
            diary.IsDirty = lastStateDirty;
            return position;
        }
    }

    /// <summary>
    /// History entry that only tracks the Diary's dirty state for a frame edit; neither TurnToState
    /// nor GoBack changes any frame data.
    /// </summary>
    public class CommonAction : DRATELIXState
    {
        Diary diary;
        Diary.OneFrame tmpFrame;

        public bool lastStateDirty;//上一帧的diary的dirty状态
        public bool lastDirtyFrame;//Redo时需要恢复新建帧的Dirty

        public CommonAction(Diary which, int position)
        {
            type = TYPE.COMMON;
            this.position = position;
            diary = which;
            // A negative position skips the frame lookup entirely, so no snapshot is taken and the
            // Diary's dirty flag is neither saved nor set; lastStateDirty keeps its default of
            // false.
            if (position < 0) return;
            Diary.OneFrame frame = diary.GetOneFrame(position);
            frame.IsClear = false;
            tmpFrame = frame.CloneFrame();
            tmpFrame.frameIdx = frame.frameIdx;
            this.lastStateDirty = diary.IsDirty;
            diary.IsDirty = true;
            this.lastDirtyFrame = frame.isDirty;
            frame.isDirty = true;
        }

        ~CommonAction()
        {
            diary = null;
        }


        
        //执行CommonAction
        public override int TurnToState()
        {
            // Redo for a negative position changes nothing and returns it; otherwise it only marks
            // the Diary dirty.
            if (position < 0)
            {
                return position;
            }
            this.diary.IsDirty = true;
            System.GC.Collect();
            
            return position;
        }



        //回退CommonAction
        public override int GoBack()
        {
            // Undo restores the saved dirty flag and always reports index 0, whatever position was
            // recorded.
            diary.IsDirty = lastStateDirty;
            return 0;
        }
    }

    /// <summary>
    /// History entry for a brush edit on one layer of one frame: it keeps the pixels of a padded,
    /// clamped rectangle both before and after the stroke, and writes one set or the other back.
    /// </summary>
    public class PaintAction : DRATELIXState
    {
        Diary diary;

        private int layerIndex;
        private Int32Rect rect;
  
        public bool lastStateDirty;//上一帧的diary的dirty状态
        public bool lastDirtyFrame;

        /// <summary>
        /// Packed copies of the rectangle at rect.Width * 4 bytes per row, taken from the before
        /// and after images.
        /// </summary>
        public byte [] dataBefore;
        public byte [] dataafter;
        /// <summary>
        /// Row length in bytes of the full layer images; SavePaintHistory passes diary.width * 4.
        /// </summary>
        int SourceWidthStep;
        public PaintAction(Diary which, int position,byte[] orginal,byte[] AfterData,Int32Rect rect,int layerIndex,int SourceWithStep)
        {
            type = TYPE.PAINT;
            this.SourceWidthStep = SourceWithStep;
            this.layerIndex = layerIndex;
            this.position = position;
            diary = which;
            // The stroke rectangle is grown by one pixel on every side, then each edge is clamped
            // to the Diary's width and height. For example, in a 100 by 50 Diary, (95,45,5,5)
            // grows to (94,44,7,7); its right edge at 101 trims Width to 6, and its bottom edge at
            // 51 trims Height to 6.
            this.rect = new Int32Rect(rect.X - 1, rect.Y - 1, rect.Width + 2, rect.Height + 2);

            // The left clamp runs before the right one, so the right-edge test uses the already
            // shifted X; moving X to 0 shrinks Width by the same amount, which keeps the right
            // edge fixed.
            if (this.rect.X < 0)
            {
                this.rect = new Int32Rect(0, this.rect.Y, this.rect.Width + this.rect.X, this.rect.Height);
            }
            if (this.rect.X + this.rect.Width > diary.width)
            {
                this.rect = new Int32Rect(this.rect.X, this.rect.Y, diary.width - this.rect.X, this.rect.Height);
            }
            if (this.rect.Y < 0)
            {
                this.rect = new Int32Rect(this.rect.X, 0, this.rect.Width, this.rect.Height + this.rect.Y);
            }
            if (this.rect.Y + this.rect.Height > diary.height)
            {
                this.rect = new Int32Rect(this.rect.X, this.rect.Y, this.rect.Width, diary.height - this.rect.Y);
            }

            // Both buffers hold only the clamped rectangle: in the example above, that is 6 * 4 *
            // 6 = 144 bytes each.
            int StrideA = this.rect.Width * 4;
            int Height = this.rect.Height;
            this.dataBefore = new byte [StrideA*Height];
            this.dataafter = new byte[StrideA * Height];
            Copy(dataBefore, this.rect.Width * 4, this.rect,  orginal, SourceWithStep);
            Copy(dataafter, this.rect.Width * 4, this.rect, AfterData,SourceWithStep);

            this.lastStateDirty = diary.IsDirty;
            diary.IsDirty = true;
            lastDirtyFrame = which.actualFrameList[position].isDirty;
            which.actualFrameList[position].isDirty = true;
        }
        /// <summary>
        /// Cuts rect out of a full image into a packed buffer: packed row r comes from image row
        /// rect.Y + r, starting rect.X * 4 bytes in, with DStride bytes copied per row. For
        /// example, with SStride 400 and rect at X 94, Y 44, packed row 0 is read from byte 44 *
        /// 400 + 376 = 17976. The source must cover every row and column of rect.
        /// </summary>
        private void Copy(byte[] dst, int DStride, Int32Rect rect,  byte[] source, int SStride)
        {
            int tmpSStart = 0, tmpDStart = 0;

            for (int packedRow = 0, imageRow = rect.Y; packedRow < rect.Height; packedRow++, imageRow++)
            {
                tmpDStart = packedRow * DStride;
                tmpSStart = imageRow * SStride + rect.X * 4;
                for (int i = 0; i < DStride; i++)
                {
                    dst[tmpDStart + i] = source[tmpSStart + i];
                }
            }
        }

        /// <summary>
        /// Inverse of Copy: each packed row is written back to image row rect.Y + r at byte rect.X
        /// * 4, with SStride bytes per row, so the same rect and strides put back exactly the
        /// pixels Copy read.
        /// </summary>
        private void Draw2Data(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int tmpDStart = 0, tmpSStart = 0;
            for (int packedRow = 0, imageRow = rect.Y; packedRow < rect.Height; packedRow++, imageRow++)
            {
                tmpDStart = imageRow * DStride + rect.X * 4;
                tmpSStart = packedRow * SStride;

                for (int i = 0; i < SStride; i++)
                {
                    dst[tmpDStart + i] = source[tmpSStart + i];
                }
            }
        }


        ~PaintAction()
        {
            diary = null;
            dataBefore=null;
            dataafter=null;
        }

        //执行PaintAction
        public override int TurnToState()
        {
            // Redo writes the after-stroke pixels into the recorded rectangle of the chosen layer.
            this.diary.IsDirty = true;
        
            Diary.OneFrame tmpFrame = this.diary.GetOneFrame(position);
            tmpFrame.IsClear = false;
            // layerIndex 0 selects paintLayerBmp1 and 1 selects paintLayerBmp2; any other value
            // leaves both layers untouched, while the Diary is still marked dirty.
            switch(layerIndex)
            {
                case 0:
                    Draw2Data(tmpFrame.paintLayerBmp1, SourceWidthStep, rect,dataafter,rect.Width * 4);
                    break;
                case 1:
                    Draw2Data(tmpFrame.paintLayerBmp2, SourceWidthStep, rect,dataafter,rect.Width * 4);
                    break;
            }
            System.GC.Collect();
            return position;
        }



        //回退PaintAction
        public override int GoBack()
        {
            // Undo restores the saved dirty flag and writes the before-stroke pixels into the same
            // rectangle.
            diary.IsDirty = lastStateDirty;

            Diary.OneFrame tmpFrame = this.diary.GetOneFrame(position);
            tmpFrame.IsClear = false;
            switch (layerIndex)
            {
                case 0:
                    Draw2Data(tmpFrame.paintLayerBmp1, SourceWidthStep, rect, dataBefore, rect.Width * 4);
                    break;
                case 1:
                    Draw2Data(tmpFrame.paintLayerBmp2, SourceWidthStep, rect, dataBefore, rect.Width*4);
                    break;
            }
            return position;
        }
    }

    /// <summary>
    /// History entry for moving a rectangle of pixels within one layer: it keeps before and after
    /// pixels of both the source rectangle OrgRect and the target DstRect, so undo and redo touch
    /// only those two regions.
    /// </summary>
    public class RetangleAction : DRATELIXState
    {
        Diary diary;
        
        private int layerIndex;
        /// <summary>
        /// OrgRect is used as given; only DstRect is clamped to the Diary's bounds in the
        /// constructor.
        /// </summary>
        private Int32Rect OrgRect, DstRect;
        public bool lastStateDirty;//上一帧的diary的dirty状态
        public bool lastDirtyFrame;
        
        /// <summary>
        /// Packed copies at Width * 4 bytes per row of each rectangle, taken from the original and
        /// the result images; the Dst pair stays null when the clamped DstRect is empty.
        /// </summary>
        public byte[] OrgdataBefore;
        public byte[] Orgdataafter;
        public byte[] DstdataBefore;
        public byte[] Dstdataafter;
        int SourceWidthStep;
        public RetangleAction(Diary which, int position, byte[] OrginalData,byte[] AfterData,Int32Rect OrgRect,Int32Rect DstRect, int layerIndex, int SourceWithStep)
        {
            type = TYPE.RetangleMove;
            this.SourceWidthStep = SourceWithStep;
            this.layerIndex = layerIndex;
            this.position = position;
            diary = which;            
            this.OrgRect = OrgRect;
            this.DstRect = DstRect;

            // DstRect is clamped on one side per axis because of the else-if: a negative X moves
            // to 0 and loses that much Width, and otherwise a right edge past diary.width is cut
            // back. For example, with width 100, X -5 and Width 20 become X 0 and Width 15, while
            // X 90 and Width 20 become Width 10.
            if (this.DstRect.X < 0)
            {
                this.DstRect = new Int32Rect(0, this.DstRect.Y, this.DstRect.Width + this.DstRect.X, this.DstRect.Height);
            }
            else if (this.DstRect.X + this.DstRect.Width > diary.width)
            {
                this.DstRect = new Int32Rect(this.DstRect.X, this.DstRect.Y, diary.width - this.DstRect.X, this.DstRect.Height);
            }

            // The same clamping is applied on Y against diary.height.
            if (this.DstRect.Y < 0)
            {
                this.DstRect = new Int32Rect(this.DstRect.X, 0, this.DstRect.Width, this.DstRect.Height + this.DstRect.Y);
            }
            else if (this.DstRect.Y + this.DstRect.Height > diary.height)
            {
                this.DstRect = new Int32Rect(this.DstRect.X, this.DstRect.Y, this.DstRect.Width, diary.height - this.DstRect.Y);
            }


            this.OrgdataBefore = new byte[this.OrgRect.Width * 4 * this.OrgRect.Height];
            this.Orgdataafter = new byte[this.OrgRect.Width * 4 * this.OrgRect.Height];
            // A target left with no width or height after clamping, such as one lying fully off
            // the left edge (X -30, Width 20 gives Width -10), gets no buffers and is skipped by
            // TurnToState.
            if (this.DstRect.Width > 0 && this.DstRect.Height > 0)
            {
                this.DstdataBefore = new byte[this.DstRect.Width * 4 * this.DstRect.Height];
                this.Dstdataafter = new byte[this.DstRect.Width * 4 * this.DstRect.Height];
            }
            // The source slices are cut with OrgRect unclamped, so org and after must already
            // contain that whole rectangle.
            Copy(this.Orgdataafter, this.OrgRect.Width * 4, this.OrgRect, AfterData, SourceWithStep);
            Copy(this.OrgdataBefore, this.OrgRect.Width * 4, this.OrgRect, OrginalData, SourceWithStep);
            if (this.DstRect.Width > 0 && this.DstRect.Height > 0)
            {
                Copy(this.DstdataBefore, this.DstRect.Width * 4, this.DstRect, OrginalData, SourceWithStep);
                Copy(this.Dstdataafter, this.DstRect.Width * 4, this.DstRect, AfterData, SourceWithStep);
            }

            this.lastStateDirty = diary.IsDirty;
            diary.IsDirty = true;
            lastDirtyFrame = which.actualFrameList[position].isDirty;
            which.actualFrameList[position].isDirty = true;
        }
        private void Copy(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int tmpSStart = 0, tmpDStart = 0;

            for (int packedRow = 0, imageRow = rect.Y; packedRow < rect.Height; packedRow++, imageRow++)
            {
                tmpDStart = packedRow * DStride;
                tmpSStart = imageRow * SStride + rect.X * 4;
                for (int i = 0; i < DStride; i++)
                {
                    dst[tmpDStart + i] = source[tmpSStart + i];
                }
            }
        }

        private void Draw2Data(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int tmpDStart = 0, tmpSStart = 0;
            for (int packedRow = 0, imageRow = rect.Y; packedRow < rect.Height; packedRow++, imageRow++)
            {
                tmpDStart = imageRow * DStride + rect.X * 4;
                tmpSStart = packedRow * SStride;

                for (int i = 0; i < SStride; i++)
                {
                    dst[tmpDStart + i] = source[tmpSStart + i];
                }
            }
        }

        ~RetangleAction()
        {
            diary = null;
            OrgdataBefore = null;
            Orgdataafter = null;
            DstdataBefore = null;
            Dstdataafter = null;
        }

        //执行RetangleAction
        public override int TurnToState()
        {
            this.diary.IsDirty = true;

            Diary.OneFrame tmpFrame = this.diary.GetOneFrame(position);
            tmpFrame.IsClear = false;
            // The source rectangle is written first and the target second; both after-slices come
            // from the same image, so where the two overlap they hold identical bytes and the
            // order does not change the result.
            switch (layerIndex)
            {
                case 0:
                    Draw2Data(tmpFrame.paintLayerBmp1, SourceWidthStep, OrgRect, Orgdataafter, OrgRect.Width * 4);
                    if (DstRect.Width > 0 && DstRect.Height > 0)
                    {
                        Draw2Data(tmpFrame.paintLayerBmp1, SourceWidthStep, DstRect, Dstdataafter, DstRect.Width * 4);
                    }
                    break;
                case 1:
                    Draw2Data(tmpFrame.paintLayerBmp2, SourceWidthStep, OrgRect, Orgdataafter, OrgRect.Width * 4);
                    if (DstRect.Width > 0 && DstRect.Height > 0)
                    {
                        Draw2Data(tmpFrame.paintLayerBmp2, SourceWidthStep, DstRect, Dstdataafter,DstRect.Width*4);
                    }
                    break;
            }
            System.GC.Collect();
            return position;
        }



        //回退RetangleAction
        public override int GoBack()
        {
            // Undo restores the saved dirty flag and writes the before-move pixels back, source
            // rectangle first.
            diary.IsDirty = lastStateDirty;

            Diary.OneFrame tmpFrame = this.diary.GetOneFrame(position);
            tmpFrame.IsClear = false;
            switch (layerIndex)
            {
                case 0:
                    Draw2Data(tmpFrame.paintLayerBmp1, SourceWidthStep, OrgRect, OrgdataBefore, OrgRect.Width * 4);
                    if (DstRect.X != -1)
                    {
                        Draw2Data(tmpFrame.paintLayerBmp1, SourceWidthStep, DstRect, DstdataBefore, DstRect.Width * 4);
                    }
                    break;
                case 1:
                    Draw2Data(tmpFrame.paintLayerBmp2, SourceWidthStep, OrgRect, OrgdataBefore, OrgRect.Width * 4);
                    if (DstRect.X != -1)
                    {
                        Draw2Data(tmpFrame.paintLayerBmp2, SourceWidthStep, DstRect, DstdataBefore, DstRect.Width * 4);
                    }
                    break;
            }
            return position;
        }
    }

    /// <summary>
    /// History entry for mirroring a whole layer of one frame; a mirror applied twice restores the
    /// layer, so GoBack runs the very same flip as TurnToState.
    /// </summary>
    public class XYFilpAction : DRATELIXState
    {
        Diary diary;

        private int layerIndex;
        private bool isX;
        public bool lastStateDirty;//上一帧的diary的dirty状态
        public bool lastDirtyFrame;
        /// <summary>
        /// Nothing is flipped here: IsXFil true picks the in-row mirror XFilp, false the row-order
        /// swap YFilp, and the Diary and frame dirty flags are saved and then set.
        /// </summary>
        public XYFilpAction(Diary which, int position,int layerIndex,bool IsXFil)
        {
            this.isX = IsXFil;            
            type = TYPE.XYFILP;
            this.layerIndex = layerIndex;
            this.position = position;
            diary = which;
            this.lastStateDirty = diary.IsDirty;
            diary.IsDirty = true;
            lastDirtyFrame = which.actualFrameList[position].isDirty;
            which.actualFrameList[position].isDirty = true;
        }

        ~XYFilpAction()
        {
            diary = null;
        }

        //执行XYFilpAction
        public override int TurnToState()
        {
            // Redo flips paintLayerBmp1 for layerIndex 0 or paintLayerBmp2 for 1, using the
            // frame's own width and height; other indices flip nothing.
            this.diary.IsDirty = true;
        
            Diary.OneFrame tmpFrame = this.diary.GetOneFrame(position);
            tmpFrame.IsClear = false;
            switch(layerIndex)
            {
                case 0:
                    if(isX)
                    {
                        XFilp(tmpFrame.paintLayerBmp1, tmpFrame.width, tmpFrame.height);
                    }
                    else
                    {
                        YFilp(tmpFrame.paintLayerBmp1, tmpFrame.width, tmpFrame.height);
                    }

                    break;
                case 1:
                    if (isX)
                    {
                        XFilp(tmpFrame.paintLayerBmp2, tmpFrame.width, tmpFrame.height);
                    }
                    else
                    {
                        YFilp(tmpFrame.paintLayerBmp2, tmpFrame.width, tmpFrame.height);
                    }
                    break;
            }
            System.GC.Collect();
            return position;
        }



        //回退XYFilpAction
        public override int GoBack()
        {
            // Undo restores the saved dirty flag and repeats the identical flip, which cancels the
            // earlier one.
            diary.IsDirty = lastStateDirty;

            Diary.OneFrame tmpFrame = this.diary.GetOneFrame(position);
            tmpFrame.IsClear = false;
            switch (layerIndex)
            {
                case 0:
                    if (isX)
                    {
                        XFilp(tmpFrame.paintLayerBmp1, tmpFrame.width, tmpFrame.height);
                    }
                    else
                    {
                        YFilp(tmpFrame.paintLayerBmp1, tmpFrame.width, tmpFrame.height);
                    }
                    break;
                case 1:
                    if (isX)
                    {
                        XFilp(tmpFrame.paintLayerBmp2, tmpFrame.width, tmpFrame.height);
                    }
                    else
                    {
                        YFilp(tmpFrame.paintLayerBmp2, tmpFrame.width, tmpFrame.height);
                    }
                    break;
            }
            
            return position;
        }

        /// <summary>
        /// Mirrors every row in place, treating data as width * height pixels of 4 bytes each:
        /// pixel i swaps with pixel width - 1 - i for i below width / 2. For example, width 5 swaps
        /// 0 with 4 and 1 with 3, while the middle pixel 2 stays put. Null data or a non-positive
        /// size returns with no change.
        /// </summary>
        public void XFilp(byte[] data, int width, int height)
        {
            if (data == null || height <= 0 || width <= 0)
                return;
            //------X方向------//
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width / 2; i++)
                {
                    byte a = data[j * width * 4 + i * 4];
                    byte b = data[j * width * 4 + i * 4 + 1];
                    byte c = data[j * width * 4 + i * 4 + 2];
                    byte d = data[j * width * 4 + i * 4 + 3];
                    data[j * width * 4 + i * 4] = data[j * width * 4 + (width - i - 1)* 4];
                    data[j * width * 4 + i * 4 + 1] = data[j * width * 4 + (width - i - 1) * 4 + 1];
                    data[j * width * 4 + i * 4 + 2] = data[j * width * 4 + (width - i - 1) * 4 + 2];
                    data[j * width * 4 + i * 4 + 3] = data[j * width * 4 + (width - i - 1) * 4 + 3];
                    data[j * width * 4 + (width - i - 1) * 4] = a;
                    data[j * width * 4 + (width - i - 1) * 4 + 1] = b;
                    data[j * width * 4 + (width - i - 1) * 4 + 2] = c;
                    data[j * width * 4 + (width - i - 1) * 4 + 3] = d;
                }
            }
        }

        /// <summary>
        /// Reverses the row order in place, swapping row j with row height - 1 - j through a
        /// one-row buffer for j below height / 2; with height 5, rows 0 and 4 and rows 1 and 3
        /// trade places, and row 2 stays.
        /// </summary>
        public void YFilp(byte[] data, int width, int height)
        {
            if (data == null || height <= 0 || width <= 0)
                return;
            //------Y方向------//
            byte[] row = new byte[width * 4];
            for (int j = 0; j<  height / 2; j++)
            {
                int first = j * width * 4;
                int last = (height - j -1) * width * 4;
                for (int i = 0; i < width * 4; i++ ) 
                {
                    row[i] = data[first + i];
                }
                for (int i = 0; i < width * 4; i++)
                {
                    data[first + i] = data[last + i];
                }
                for (int i = 0; i < width * 4; i++)
                {
                    data[last + i] = row[i];
                }
            }
        }
    }

    /// <summary>
    /// History entry for shifting one frame a step through the Diary's MoveForward or MoveBack.
    /// </summary>
    public class MoveFrameAction : DRATELIXState
    {
        Diary diary;
        public bool lastStateDirty;//上一帧的diary的dirty状态
        
        public bool IsForward;
        public MoveFrameAction(Diary which, int position,bool IsForward)
        {
            this.type = TYPE.XYFILP;
            this.position = position;
            diary = which;
            this.IsForward = IsForward;
            this.lastStateDirty = diary.IsDirty;
            diary.IsDirty = true;            
        }

        ~MoveFrameAction()
        {
            diary = null;
        }

        //执行MoveFrameAction
        public override int TurnToState()
        {
            
            diary.IsDirty = true;
            // Redo repeats the recorded move from position.
            if (IsForward)
            {
                this.diary.MoveForward(position);
            }
            else
            {
                this.diary.MoveBack(position);
            }
            System.GC.Collect();
            return position;
        }



        //回退MoveFrameAction
        public override int GoBack()
        {
            // Undo restores the saved dirty flag and applies the opposite move from the
            // neighbouring index: position + 1 after a forward move, position - 1 after a backward
            // one; it still reports the original position.
            diary.IsDirty = lastStateDirty;
            if (IsForward)
            {
                this.diary.MoveBack(position + 1);
            }
            else
            {
                this.diary.MoveForward(position - 1);
            }
            System.GC.Collect();
            return position;
        }
    }

    /// <summary>
    /// History entry for exchanging the two paint layers of a frame; the exchange is its own
    /// inverse, so GoBack and TurnToState run the same swap.
    /// </summary>
    public class FrameLayersSwitchAction : DRATELIXState
    {
        Diary diary;

        public bool lastStateDirty;//上一帧的diary的dirty状态
        public FrameLayersSwitchAction(Diary which, int position)
        {
            this.type = TYPE.XYFILP;
            this.position = position;
            diary = which;
            this.lastStateDirty = diary.IsDirty;
            diary.IsDirty = true;
        }

        ~FrameLayersSwitchAction()
        {
            diary = null;
        }

        //执行FrameLayersSwitchAction
        public override int TurnToState()
        {
            this.diary.IsDirty = true;
            Diary.OneFrame tmpFrame = this.diary.GetOneFrame(position);
            tmpFrame.IsClear = false;
            byte tmpByte;
            // The swap runs byte by byte over paintLayerBmp1.Length, so paintLayerBmp2 must be at
            // least that long.
            for (int i = 0; i < tmpFrame.paintLayerBmp1.Length; i++)
            {
                tmpByte = tmpFrame.paintLayerBmp1[i];
                tmpFrame.paintLayerBmp1[i] = tmpFrame.paintLayerBmp2[i];
                tmpFrame.paintLayerBmp2[i] = tmpByte;

            }
            System.GC.Collect();
            return position;
        }



        //回退FrameLayersSwitchAction
        public override int GoBack()
        {
            // Undo restores the saved dirty flag and swaps the layers back.
            diary.IsDirty = lastStateDirty;

            Diary.OneFrame tmpFrame = this.diary.GetOneFrame(position);
            tmpFrame.IsClear = false;
            byte tmpByte;
            for (int i = 0; i < tmpFrame.paintLayerBmp1.Length; i++)
            {
                tmpByte = tmpFrame.paintLayerBmp1[i];
                tmpFrame.paintLayerBmp1[i] = tmpFrame.paintLayerBmp2[i];
                tmpFrame.paintLayerBmp2[i] = tmpByte;

            }
            return position;
        }
    }

    /// <summary>
    /// Keeps the history of Diary edits and sets the two buttons so each is enabled only when an
    /// undo or redo is possible.
    /// </summary>
    public class Undoredo
    {
        /// <summary>
        /// UndoStack holds older actions with the newest last, and RedoStack holds undone actions
        /// with the last one undone last; the newest action lives in currentState, not in
        /// UndoStack.
        /// </summary>
        List<DRATELIXState> UndoStack;
        List<DRATELIXState> RedoStack;

        /// <summary>
        /// Cap on UndoStack's length; with currentState on top, up to Level + 1 actions can be
        /// undone in a row.
        /// </summary>
        int Level;

        DRATELIXState currentState;

        Button undoButton;
        Button redoButton;

        public Undoredo(int stackLevel, Button undoButton, Button redoButton)
        {
            Level = stackLevel;
            UndoStack = new List<DRATELIXState>();
            RedoStack = new List<DRATELIXState>();
          
            currentState = null;

            this.undoButton = undoButton;
            this.redoButton = redoButton;

            // Runs once here so that both buttons start disabled, since both lists are empty and
            // currentState is null.
            Update();
        }

        ~Undoredo()
        {
            UndoStack.Clear();
            RedoStack.Clear();
            undoButton = null;
            redoButton = null;
            System.GC.Collect();
        }

        /// <summary>
        /// Undo is enabled while currentState or UndoStack holds an action, and redo while
        /// RedoStack is not empty. Each change goes through the button's Dispatcher with Invoke at
        /// Send priority, so it runs on the button's thread and is finished before Update returns,
        /// even when Update is called from another thread.
        /// </summary>
        public void Update()
        {

            if (UndoStack.Count == 0 && currentState == null)
            {
                undoButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(
                    delegate { undoButton.IsEnabled = false; }));
            }
            else
            {
                undoButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(
                    delegate { undoButton.IsEnabled = true; }));
            }

            if (RedoStack.Count == 0)
            {
                redoButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(
                    delegate { redoButton.IsEnabled = false; }));
            }
            else
            {
                redoButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(
                    delegate { redoButton.IsEnabled = true; }));
            }
        }

        /// <summary>
        /// The Save methods share one order: reject a null Diary or a position outside 0 to Length
        /// - 1, discard the redo history, push the current action onto UndoStack, build the new
        /// action (whose constructor marks the Diary dirty), drop the oldest UndoStack entry if
        /// Count exceeds Level, and refresh the buttons.
        /// </summary>
        public void SaveXYFilpHistory(Diary diary, int position, int layerIndex, bool IsX)
        {
            if (diary == null)
            {
                return;
            }

            if (position < 0 || position >= diary.Length)
            {
                return;
            }

            //添加新操作时清空redo栈
            RedoStack.Clear();
            if (currentState != null)
            {
                UndoStack.Add(currentState);
            }

            currentState = new XYFilpAction(diary, position, layerIndex,IsX);
            // Only one entry can be added per call, so removing the single oldest entry keeps
            // Count at Level or below. For example, with Level 2, a fourth save leaves UndoStack
            // holding the second and third actions, with the fourth in currentState and the first
            // discarded.
            if (UndoStack.Count > Level)
            {
                UndoStack.RemoveAt(0);
            }
            Update();
        }
        public void SaveMoveHistorty(Diary diary, int position, bool isForward)
        {
            if (diary == null)
            {
                return;
            }

            if (position < 0 || position >= diary.Length)
            {
                return;
            }

            //添加新操作时清空redo栈
            RedoStack.Clear();
            if (currentState != null)
            {
                UndoStack.Add(currentState);
            }

            currentState = new MoveFrameAction(diary, position, isForward);
            if (UndoStack.Count > Level)
            {
                UndoStack.RemoveAt(0);
            }
            Update();
        }

        /// <summary>
        /// Records a frame that already sits at position, so the index must fall within the current
        /// length.
        /// </summary>
        public void SaveNewPasteHistory(Diary diary, int position)
        {
            if (diary == null)
            {
                return;
            }
            //condition
            if (position < 0 || position >= diary.Length)
            {
                return;
            }

            //添加新操作时清空redo栈
            RedoStack.Clear();
            if (currentState != null)
            {
                UndoStack.Add(currentState);
            }
            currentState = new PasteOrNewAction(diary, position);
            if (UndoStack.Count > Level)
            {
                UndoStack.RemoveAt(0);
            }
            Update();
        }
        public void SaveSwitchLayerHistory(Diary diary, int position)
        {
            if (diary == null)
            {
                return;
            }
            //condition
            if (position < 0 || position >= diary.Length)
            {
                return;
            }

            //添加新操作时清空redo栈
            RedoStack.Clear();
            if (currentState != null)
            {
                UndoStack.Add(currentState);
            }
            currentState = new FrameLayersSwitchAction(diary, position);
            if (UndoStack.Count > Level)
            {
                UndoStack.RemoveAt(0);
            }
            Update();
        }

        /// <summary>
        /// The layer row length is passed as diary.width * 4, so org and after must be full images
        /// of the Diary's size at 4 bytes per pixel.
        /// </summary>
        public void SaveRetanglePaintHistory(Diary diary, int position, byte[] org, byte[] after, Int32Rect OrgRect, Int32Rect DstRect,int layerIndex)
        {
            if (diary == null)
            {
                return;
            }

            if (position < 0 || position >= diary.Length)
            {
                return;
            }

            //添加新操作时清空redo栈
            RedoStack.Clear();
            if (currentState != null)
            {
                UndoStack.Add(currentState);
            }
            currentState = new RetangleAction(diary, position, org, after, OrgRect, DstRect, layerIndex, diary.width*4);
            if (UndoStack.Count > Level)
            {
                UndoStack.RemoveAt(0);
            }
            Update();
        }

        /// <summary>
        /// org and after are the full layer images from before and after the stroke, with a row
        /// length of diary.width * 4.
        /// </summary>
        public void SavePaintHistory(Diary diary, int position, byte[] org,byte[] after, Int32Rect rect,int layerIndex)
        {
            if (diary == null)
            {
                return;
            }

            if (position < 0 || position >= diary.Length)
            {
                return;
            }

            //添加新操作时清空redo栈
            RedoStack.Clear();
            if (currentState != null)
            {
                UndoStack.Add(currentState);
            }
            currentState = new PaintAction(diary, position, org, after,rect,layerIndex,diary.width*4);
            if (UndoStack.Count > Level)
            {
                UndoStack.RemoveAt(0);
            }
            Update();
        }

        /// <summary>
        /// Unlike the other Save methods, position may equal diary.Length here, one past the last
        /// index of the current frames.
        /// </summary>
        public void SaveDeleteCutHistory(Diary diary, int position, Diary.OneFrame delectOrCuttedFrame)
        {
            if (diary == null)
            {
                return;
            }
            //condition
            if (position < 0 || position > diary.Length)
            {
                return;
            };

            //添加新操作时清空redo栈
            RedoStack.Clear();
            if (currentState != null)
            {
                UndoStack.Add(currentState);
            }
            currentState = new DeleteOrCutAction(diary, position, delectOrCuttedFrame);
            if (UndoStack.Count > Level)
            {
                UndoStack.RemoveAt(0);
            }
            Update();
        }

        /// <summary>
        /// Reverts currentState and moves it to RedoStack, then pops UndoStack's top into
        /// currentState, or sets currentState to null when UndoStack is empty. Returns the index
        /// GoBack gives, or -1 when there is nothing to undo.
        /// </summary>
        public int UnDo() //return the currentPosition
        { 
            //撤销当前操作，并且生成redo状态
            if (currentState != null)
            {
                int needPosition = currentState.GoBack();
                RedoStack.Add(currentState);

                //更新栈顶元素
                if (UndoStack.Count != 0)
                {
                    currentState = UndoStack[UndoStack.Count - 1];
                    UndoStack.RemoveAt(UndoStack.Count - 1);
                }
                else
                {
                    currentState = null;
                }
                Update();
                return needPosition;
            }
            return -1;
        }

        /// <summary>
        /// Pushes currentState back onto UndoStack, takes the last undone action as current and
        /// reapplies it, returning its TurnToState index, or -1 when RedoStack is empty. No
        /// trimming is needed here: each push matches an entry UnDo took off UndoStack, since a
        /// Save call empties RedoStack.
        /// </summary>
        public int Redo() //return the currentPosition
        {
            if (RedoStack.Count == 0)
            {
                return -1;
            }
            //恢复到前一状态
            if (currentState != null)
            {
                UndoStack.Add(currentState);
            }
            currentState = RedoStack[RedoStack.Count - 1];
            RedoStack.RemoveAt(RedoStack.Count - 1);
            Update();
            return currentState.TurnToState();
        }
       
    }
}
