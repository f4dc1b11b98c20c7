/*
 * Keeps one diary as a folder of numbered pages, each drawn on two BGRA layers, plus a description
 * file holding the diary's settings and page order as XML passed through JhEncrypt. A Diary is
 * either created with a new folder or opened from an existing one. LoadFrameFromFile then wraps
 * each listed page number in a nested OneFrame. The editing methods insert, cut, paste, move and
 * remove pages, and they keep FrameList, actualFrameList and the items of every registered preview
 * ListBox in the same order. A OneFrame holds its pixels in memory only while needed: setting
 * IsClear flushes them to temporary files numbered from 1000, and GetOneFrame flushes every page
 * except the one asked for and the one asked for before it. Saved page files are written by
 * SaveFrame, which CloseAndSaveDialy runs for each page after writing the description;
 * CloseAndUnSaveDialy instead drops temporary files and either rereads the description or, for a
 * diary never saved, deletes its folder.
 */
using System;

using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace Management
{
    public class Diary
    {
    
        /// <summary>
        /// Backing value for Rank; it starts at 1, the lowest value the setter allows.
        /// </summary>
        private int rank = 1;

        /// <summary>
        /// Category labels in a fixed order. A diary stores its category as a position in this list
        /// (the type field), so reordering or inserting labels changes the meaning of values
        /// already written to description files.
        /// </summary>
        public static List<string> Classes = new List<string>
        {
            "未分类",
            "生活",
            "随笔",
            "动漫",
            "作业",
            "其它"
        };

        /// <summary>
        /// Maps a label to its position in Classes. A label not in the list, including null, falls
        /// back to 0, the first label.
        /// </summary>
        public static int GetClassInt(string type)
        {
            if (Classes.Contains(type))
            {
                return Classes.IndexOf(type);
            }
            return 0;
        }

        /// <summary>
        /// Clamps to the range 1 to 5: setting 7 stores 5, and setting 0 or -3 stores 1.
        /// LoadDialyFromDecritionFile goes through this setter, so an out-of-range Rank in a
        /// description file is clamped as well.
        /// </summary>
        public int Rank
        {
            get
            {
                return rank;
            }
            set
            {
                if (value > 5)
                {
                    rank = 5;
                }
                else if (value < 1)
                {
                    rank = 1;
                }
                else
                {
                    rank = value;
                }
            }
        }

        /// <summary>
        /// Category as a position in Classes; saved and loaded as the type attribute.
        /// </summary>
        public int type;

        /// <summary>
        /// Set equal to name at creation, then saved and loaded on its own, so it can differ from
        /// name afterwards.
        /// </summary>
        public string displayName;

        /// <summary>
        /// Written as the text "Private" for PRIVATE_DIALY and "Public" otherwise. On load, any
        /// text other than "Private" gives PUBLIC_DIALY.
        /// </summary>
        public enum Authority{
			PUBLIC_DIALY, 
			PRIVATE_DIALY
		};

		/// <summary>
		/// Text forms in the same order as the Authority values, so (int)authority indexes this
		/// list.
		/// </summary>
		public static List<string> AuthorityString = new List<string>{"Public","Private"};
        //------------------------------------------------------
        public Authority authority;
	
		public bool asFrontPage;
        //------------------------------------------------------

        //------------------------------------------------------
		public bool IsInitialize;

		/// <summary>
		/// Both are stored as plain attributes of the description XML, and SaveString2File passes
		/// the whole text through JhEncrypt before writing.
		/// </summary>
		public string userName = "";
		public string userPassWord = "";
		/// <summary>
		/// Written with DateTime.ToString and read back with DateTime.Parse, both under the current
		/// culture. Fractions of a second do not survive the round trip.
		/// </summary>
		public DateTime createTime = System.DateTime.Now;
		public DateTime lastRevisedTime = System.DateTime.Now;
		public string name = "";
		public string directory = "";
        public string uuid = "";

		/// <summary>
		/// Page size in pixels, given to every page this diary creates or loads. Each layer row
		/// takes width * 4 bytes, so the default 480x640 gives 1,228,800 bytes per layer.
		/// </summary>
		public int width = 480;
		public int height = 640;


		/// <summary>
		/// Number of layer files per page, used as the bound of the deletion loops.
		/// </summary>
		private const int layCount = 2;

        /// <summary>
        /// Answers 0 when FrameList is null; Length reads the same count without that check.
        /// </summary>
        public int PageCount
        {
            get
            {
                if ( FrameList == null )
                {
                    return 0;
                }
                return this.FrameList.Count;
            }
        }

		/// <summary>
		/// Name of the description file inside the diary folder. DeleteFolder matches it through
		/// its .des ending.
		/// </summary>
		private const string DialyDescripitionFile = "Diary.des";
		private const string showfix = ".bmp";

		//------------------------------------------------------
        public int RecordingFrameRate = 1;

        /// <summary>
        /// Page file numbers in reading order; indexSeq stores this order. While pages are loaded,
        /// position i here, actualFrameList[i] and Items[i] of each registered ListBox describe the
        /// same page, and every editing method updates all three together.
        /// </summary>
        private List<int> FrameList = new List<int>();

        /// <summary>
        /// File numbers of pages removed by RemoveFrame or RemoveFrameAt. CloseAndSaveDialy deletes
        /// their files. Pasting the page back, or passing it to InsertOneFrame, takes the number
        /// out again so its files survive.
        /// </summary>
        private List<int> RubbishBin = new List<int>();

		/// <summary>
		/// Null until LoadFrameFromFile or GetactualFrameListState fills it, and set back to null
		/// by both close methods. Most editing methods index it directly, so they need the pages
		/// loaded.
		/// </summary>
		public List<OneFrame> actualFrameList;

		/// <summary>
		/// Every page number loaded from the description or handed out by GetUnUsedIndex. Numbers
		/// are only ever added, so one Diary instance never hands out the same number twice, even
		/// after its page is cut and dropped.
		/// </summary>
		private List<int> BaoLiu = new List<int>();

		/// <summary>
		/// Reset to false by both close methods.
		/// </summary>
		public bool IsDirty;

	    //------------------------------------------------------
		private List<System.Windows.Controls.ListBox> boxList = new List<System.Windows.Controls.ListBox>();

        //------------------------------------------------------
        public bool IsNewOne;


		/// <summary>
		/// Clipboard page. A frameIdx of -1 marks a copy made by CopyOneFrame(int), and
		/// PasteOneFrame clones it again for each paste. Any other value means the clipboard holds
		/// the cut or deleted page itself, which a paste puts back once and then clears.
		/// </summary>
		public OneFrame cutFrameBorad;
		public OneFrame cutorDeleted;

    
        /// <summary>
        /// Creates a new diary. The folder and description file are written only when the folder
        /// does not exist yet; an existing folder is left untouched but still counts as
        /// initialised. Any exception leaves IsInitialize false. IsNewOne stays true until
        /// CloseAndSaveDialy, so discarding before then deletes the folder.
        /// </summary>
        public Diary(string userName, string userPassWord,string directory,string name,Authority authority,bool asFrontPage, int height, int width)
        {
            this.userName = userName;
            this.userPassWord = userPassWord;
            this.directory = directory;
            this.name = name;
			this.displayName = name;
            this.asFrontPage = asFrontPage;
            this.authority = authority;
            this.width = width;
            this.height = height;
            this.createTime = System.DateTime.Now;
            // SaveDialyToDescriptionFile replaces this uuid with another new one. When a fresh
            // folder is made, the stored uuid is therefore not the one set here.
            this.uuid = System.Guid.NewGuid().ToString();
            this.IsNewOne = true;
            try
            {

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                    this.SaveDialyToDescriptionFile();
                    this.IsInitialize = true;
                }
                else
                {
                    this.IsInitialize = true;
                }
            }
            catch (Exception)
            {
                this.IsInitialize = false;
            }
        }


		/// <summary>
		/// Opens an existing diary from its folder. Page numbers read from the description are
		/// copied into BaoLiu, so GetUnUsedIndex will not give a new page a number whose files
		/// already exist. Page pixels are not read here; LoadFrameFromFile does that.
		/// </summary>
		public Diary(string directory)
		{

			this.directory = directory;
            if ( LoadDialyFromDecritionFile() )
            {
			    this.IsInitialize = true;
			    this.directory = directory;
				BaoLiu.AddRange(this.FrameList);
				UpdatePreviewList();
            }
            else
            {
                this.IsInitialize = false;
            }
			this.IsNewOne = false;
		}

		/// <summary>
		/// Rereads settings and page order from the description, which also deletes stray page
		/// files through ParseIndexStream. Pages already in actualFrameList are not touched, and
		/// the success flag is ignored.
		/// </summary>
		public void Update()
		{
			LoadDialyFromDecritionFile();
		}

		/// <summary>
		/// Builds one OneFrame per listed number without reading any pixels; each page starts
		/// cleared and loads on demand. A number missing any of its four files (_l0, _l1, .p, .pre)
		/// is dropped from FrameList too, so the two lists stay in step.
		/// </summary>
		public void LoadFrameFromFile()
		{
			actualFrameList = new List<OneFrame>();
			List<int> toDelete = new List<int>();
			foreach (int idx in FrameList)
			{ 
				OneFrame frame = new OneFrame(directory + "\\", idx);
				// The file-based OneFrame constructor sets no size, so the diary's size is given
				// here before any pixels are read.
				frame.width = width;
				frame.height = height;
				if (frame.FileOk)
				{
					actualFrameList.Add(frame);
				}
				else
				{
					// Removals are collected and done after the loop because a List cannot change
					// while foreach walks it.
					toDelete.Add(idx);
				}
			}
            // this part is used to keep the cosistence of the md file and page file
			foreach (int i in toDelete)
				FrameList.Remove(i);
		


			UpdatePreviewList();
		}


		/// <summary>
		/// Points the diary at another folder and writes the description there. Page files are not
		/// moved or copied, and OneFrame objects already built keep their own directory.
		/// </summary>
		public void ReplaceDirectory(string directory)
		{
			this.directory = directory;
			SaveDialyToDescriptionFile();
		}

		/// <summary>
		/// Discards edits. UnSaveFrame deletes each page's temporary files and, where a page had
		/// some, clears its dirty mark. With that mark cleared, the IsClear step writes nothing and
		/// just drops the pixels. A diary never saved loses its whole folder; an existing one
		/// rereads its page order from the description.
		/// </summary>
		public void CloseAndUnSaveDialy()
		{
			if (actualFrameList != null)
			{
				foreach (OneFrame frame in actualFrameList)
				{
					frame.UnSaveFrame();
				}
				foreach (OneFrame frame in actualFrameList)
				{
					frame.IsClear = true;
				}	
				actualFrameList = null;
			}
            if (IsNewOne)
            {
                DestoryDialy();
            }
            else
            {
                LoadDialyFromDecritionFile();
            }

			IsDirty = false;
		}


		/// <summary>
		/// Commits edits. IsNewOne is cleared first, so a later discard rereads the folder instead
		/// of deleting it. The description with the current page order is written before the pages.
		/// Each page is then saved over its own number and released; a page whose save fails is
		/// flushed to temporary files by the IsClear step instead.
		/// </summary>
		public void CloseAndSaveDialy()
		{
            this.IsNewOne = false;
			SaveDialyToDescriptionFile();
			if (actualFrameList != null)
			{
				foreach (OneFrame frame in actualFrameList)
				{
					frame.SaveFrame();
				}
				foreach (OneFrame frame in actualFrameList)
				{
					frame.IsClear = true;
				}	
				actualFrameList = null;
			}
            
			IsDirty = false;
			GC.Collect();

			// DeleteFileInHardDisk removes .p, _l0 and _l1 for each number but leaves .pre. The
			// .pre file is removed by DeleteExtraFile on the next load, because its number is no
			// longer in the page order.
			foreach (int index in RubbishBin)
			{
				DeleteFileInHardDisk(index);
			}
		}
		//------------------------------------------------------
        
		public string GetDiaryPreviewImage2()
		{
			// Encodes the first page's preview as PNG into the tmp folder under the application
			// base, named from uuid plus a counter. If a name cannot be written, for example
			// because an earlier file of that name is still open, the next counter is tried, up to
			// 20 times. Needs actualFrameList loaded with at least one page. The tmp folder is not
			// created here.
			BitmapSource img = actualFrameList[0].GetPreviewImage();
			int i = 0;

			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(img));
			while (i < 20)
			{
				try
				{
					string toSave = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\tmp\" + uuid +".pre"+i;
					System.IO.FileStream imageFile = new System.IO.FileStream(toSave,FileMode.Create);
					encoder.Save(imageFile);
					imageFile.Close();
					return AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\tmp\"+uuid +".pre"+i;
				}
				catch(Exception e)
				{
					i++;
					continue;
				}
			}
			// Reached only after all twenty attempts fail; the returned name then ends in 20.
			return AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\tmp\"+uuid+ ".pre"+i;
		}
		//------------------------------------------------------
		public string GetDiaryPreviewImage()
		{
			//check files
            if (FrameList != null && FrameList.Count > 0)
            {
                // Finds the first page in reading order whose saved .pre file exists and copies it
                // into the tmp folder, so the caller shows a copy instead of the diary's own file.
                // Target names uuid.pre0 to uuid.pre9 are tried in turn, moving on when a copy
                // throws. Null means all ten failed. With no pages, or no .pre file at all, the
                // default image path is returned.
                for(int i=0;i<FrameList.Count;i++)
                {
                    //find the first exist image
                    string filename = directory + "\\" + FrameList[i]+".pre";

                    if (System.IO.File.Exists(filename))
                    {
                        //copy it to temp dir and return it;
                        string toSave = uuid + ".pre";
                        for (int j = 0; j < 10; j++)
                        {
                            try
                            {
                                // The tmp folder is created on demand, so the first copy after
                                // start-up finds it.
                                if (!System.IO.Directory.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\tmp\"))
                                {
                                    System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\tmp\");
                                }
                                System.IO.File.Copy(filename, AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\tmp\" + toSave + j,true);
                                return AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\tmp\" + toSave + j;
                            }
                            catch(Exception e)
                            {
                                continue;
                            }
                        }
                        return null;
                        
                    }
                }
                return @"Images/DiaryFace.png";
            }
			return @"Images/DiaryFace.png";
		}



		/// <summary>
		/// Sets IsClear on every loaded page, which writes dirty pixels to temporary files and
		/// releases them. A page whose write fails stays in memory.
		/// </summary>
		public void ClearCache()
		{
			if (this.actualFrameList != null)
			{
				foreach (OneFrame frame in this.actualFrameList)
				{
					frame.IsClear = true;
				}
			}
		}

		/// <summary>
		/// Returns false only if DeleteFolder throws. DeleteFolder swallows its own delete errors,
		/// so true does not show that the folder is gone.
		/// </summary>
		public bool DestoryDialy()
		{
			try
			{
				this.DeleteFolder(this.directory);
				return true;
			}
			catch (Exception)
			{
				return false;
			}

		}

		/// <summary>
		/// Two diaries match when user name, creation time and folder path are all equal.
		/// </summary>
		public bool equals(Diary diary)
		{
			if ((this.userName == diary.userName) && this.createTime.Equals(diary.createTime) && (this.directory == diary.directory))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Same count as PageCount, but FrameList is read without a null check.
		/// </summary>
		public int Length { get { return FrameList.Count; } }

		/// <summary>
		/// Passes actualFrameList.Count, which equals FrameList.Count while the lists agree.
		/// InsertOneFrameAfter therefore takes its append branch and the blank page goes last.
		/// Needs the pages loaded.
		/// </summary>
		public OneFrame AndNewFrameAndGet()
		{
			return this.InsertOneFrameAfter(actualFrameList.Count);
		}

		/// <summary>
		/// Inserts a blank page right after position: with three pages and position 1, the new page
		/// becomes position 2. A position at or past the page count throws instead of appending.
		/// </summary>
		public OneFrame AndNewFrameAndGet(int position)
		{
			if (position >= FrameList.Count)
			{
				throw new Exception("索引超出范围!");
			}
			return this.InsertOneFrameAfter(position);
		}
        /// <summary>
        /// Appends a blank page and returns its position, which is the last one.
        /// </summary>
        public int AddNewFrame()
        {
            InsertOneFrameAfter(FrameList.Count);
            return FrameList.Count-1;
        }
        /// <summary>
        /// Inserts after position like AndNewFrameAndGet(int), but returns position itself, the
        /// page before the new one. The new page sits at position + 1.
        /// </summary>
        public int AddNewFrame(int position)
        {
            if (position >=FrameList.Count)
            {
                throw new Exception("索引超出范围!");
            }
            InsertOneFrameAfter(position);
            return position;
        }

        /// <summary>
        /// A position at or past the end appends; otherwise the page goes to position + 1. With
        /// three pages, position 2 inserts at 3 through InsertOneFrame, and position 3 appends
        /// through InsertOneFrameAtLast, landing in the same place. Position -1 puts the page
        /// first.
        /// </summary>
        public OneFrame InsertOneFrameAfter(int position)
        {
            if (FrameList.Count <= position)
            {
				return InsertOneFrameAtLast();
            }
            else
            {
                return this.InsertOneFrame(position + 1);
            }
        }

        /// <summary>
        /// Creates a blank, transparent page under a fresh number and appends it to FrameList,
        /// actualFrameList and every registered ListBox. The page is held in memory and marked
        /// dirty, so its preview is drawn from memory and needs no file yet.
        /// </summary>
        public OneFrame InsertOneFrameAtLast()
        {
            int newIndex = GetUnUsedIndex();
            OneFrame newFrame = new OneFrame(width, height, newIndex, this.directory + "\\");
            FrameList.Add(newIndex);
			actualFrameList.Add(newFrame);
			foreach (System.Windows.Controls.ListBox box in boxList)
			{
				System.Windows.Controls.Image image = new System.Windows.Controls.Image();
				image.Source = newFrame.GetPreviewImage();
				box.Items.Add(image);
			}
			UpdateToolTip();
            return newFrame;
        }

        /// <summary>
        /// Works like InsertOneFrameAtLast but inserts at position itself, moving that page and all
        /// later ones up by one. Position must lie between 0 and the page count.
        /// </summary>
        public OneFrame InsertOneFrame(int position)
        {
            int newIndex = GetUnUsedIndex();
            OneFrame newFrame = new OneFrame(width, height, newIndex, this.directory + "\\");
            FrameList.Insert(position, newIndex);
            actualFrameList.Insert(position, newFrame);
			foreach (System.Windows.Controls.ListBox box in boxList)
			{
				System.Windows.Controls.Image image = new System.Windows.Controls.Image();
				image.Source = newFrame.GetPreviewImage();
				box.Items.Insert(position,image);
			}
			UpdateToolTip();
            return newFrame;
        }
        /// <summary>
        /// Inserts a copy of frameOrg at position under a fresh number. CloneFrame loads frameOrg's
        /// pixels if it was cleared and leaves them loaded. The copy is dirty and has no files
        /// until it is flushed or saved.
        /// </summary>
        public OneFrame CopyOneFrame(OneFrame frameOrg,int position)
        {
            int newIndex = GetUnUsedIndex();
            OneFrame newFrame = frameOrg.CloneFrame(newIndex);
            FrameList.Insert(position, newIndex);
            actualFrameList.Insert(position, newFrame);

			foreach (System.Windows.Controls.ListBox box in boxList)
			{
				System.Windows.Controls.Image image = new System.Windows.Controls.Image();
				image.Source = newFrame.GetPreviewImage();
				box.Items.Insert(position, image);
			}
			UpdateToolTip();
            return newFrame;
        }

		/// <summary>
		/// Numbers every preview image from 1 in list order. It runs after each insert, removal or
		/// move, because item positions shift. Every item must be an Image, or the cast throws.
		/// </summary>
		public void UpdateToolTip()
		{
			foreach (System.Windows.Controls.ListBox box in boxList)
			{
				for (int i = 0; i < box.Items.Count; i++)
				{
					((System.Windows.Controls.Image)box.Items[i]).ToolTip = (i + 1).ToString();
				}
			}
		}

		//------------------------------------------------------

        public void CopyOneFrame(int position)
        {
			// Puts a copy of the page on the clipboard without changing the diary. CloneFrame()
			// gives the copy frameIdx -1, which PasteOneFrame reads as a copy to clone under a new
			// number. Out-of-range positions are ignored.
			if (position < 0 || position >= actualFrameList.Count)
			{
				return;
			}
			cutFrameBorad = actualFrameList[position].CloneFrame();	
		}

		/// <summary>
		/// Moves the page object itself to the clipboard, keeping its number and leaving that
		/// number out of RubbishBin. Returns the position to select next: with three pages, cutting
		/// at 2 returns 1, cutting at 0 returns 0, and cutting the only page returns -1. An
		/// out-of-range position is returned unchanged.
		/// </summary>
		public int CutOneFrame(int position)
		{
			if (position < 0 || position >= actualFrameList.Count)
			{
				return position;
			}
			this.cutFrameBorad = actualFrameList[position];

			this.FrameList.RemoveAt(position);
			this.actualFrameList.RemoveAt(position);
			foreach (System.Windows.Controls.ListBox box in boxList)
			{
				((System.Windows.Controls.Image)box.Items[position]).Source = null;
				// The image source is cleared before the item goes, so the removed Image no longer
				// refers to the page bitmap.
				box.Items.RemoveAt(position);
			}
			UpdateToolTip();
			if (FrameList.Count != 0)
			{
				if (position >= FrameList.Count)
				{ 
					return position - 1;
				}
				return position;
			}
			return -1;

		}

		/// <summary>
		/// Puts an existing page back at position under its own number. The number is taken out of
		/// RubbishBin so CloseAndSaveDialy will not delete its files. Returns position.
		/// </summary>
		public int InsertOneFrame(OneFrame frame, int position)
		{
			FrameList.Insert(position, frame.frameIdx);
			actualFrameList.Insert(position, frame);

			if (this.RubbishBin.Contains(frame.frameIdx))
			{
				this.RubbishBin.Remove(frame.frameIdx);
			}

			foreach (System.Windows.Controls.ListBox box in boxList)
			{
				System.Windows.Controls.Image image = new System.Windows.Controls.Image();
				image.Source = frame.GetPreviewImage();
				box.Items.Insert(position, image);
			}
			UpdateToolTip();
			return position;
		}

        /// <summary>
        /// A negative position means append. Nothing happens when the clipboard is empty.
        /// </summary>
        public void PasteOneFrame(int position)
        {

			if (this.cutFrameBorad == null)
			{
				return;
			}
			// A copy stays on the clipboard and is cloned under a fresh number each time, so
			// pasting twice gives two independent pages.
			if (cutFrameBorad.frameIdx == -1)
			{
				// a frame copy from other;
				if (position < 0)
				{
					position = FrameList.Count;
				}
				int newIndex = GetUnUsedIndex();
				OneFrame newFrame = cutFrameBorad.CloneFrame(newIndex);
				FrameList.Insert(position, newIndex);
				actualFrameList.Insert(position, newFrame);

				foreach (System.Windows.Controls.ListBox box in boxList)
				{
					System.Windows.Controls.Image image = new System.Windows.Controls.Image();
					image.Source = newFrame.GetPreviewImage();
					box.Items.Insert(position, image);
				}
				UpdateToolTip();
				
			}
			else
			{ 
				// A cut or deleted page goes back as the same object with its old number, so the
				// clipboard is emptied first; pasting it a second time would put one number in
				// FrameList twice.
				OneFrame frame = this.cutFrameBorad;
				this.cutFrameBorad = null;
				// Taking the number out of RubbishBin keeps CloseAndSaveDialy from deleting the
				// files of a deleted page that was pasted back.
				if (this.RubbishBin.Contains(frame.frameIdx))
				{
					this.RubbishBin.Remove(frame.frameIdx);
				}
				if (position >= 0)
				{
					this.actualFrameList.Insert(position, frame);
					FrameList.Insert(position, frame.frameIdx);
					foreach (System.Windows.Controls.ListBox box in boxList)
					{
						System.Windows.Controls.Image image = new System.Windows.Controls.Image();
						image.Source = frame.GetPreviewImage();
						box.Items.Insert(position, image);
					}

				}
				else
				{
					this.actualFrameList.Add(frame);
					FrameList.Add(frame.frameIdx);
					foreach (System.Windows.Controls.ListBox box in boxList)
					{
						System.Windows.Controls.Image image = new System.Windows.Controls.Image();
						image.Source = frame.GetPreviewImage();
						box.Items.Add(image);
					}
				}
				UpdateToolTip();
			}
        }

        /// <summary>
        /// Removes a page by its file number and marks that number for deletion on save; unlike
        /// RemoveFrameAt, it leaves the clipboard alone. A page whose number is not listed is
        /// ignored. The list position is taken before the removals because the ListBox items are
        /// removed by position.
        /// </summary>
        public void RemoveFrame(OneFrame frame)
        {
            int index = frame.frameIdx;
            if (this.FrameList.Contains(index))
            {
                int listindex = FrameList.IndexOf(index);
                this.RubbishBin.Add(frame.frameIdx);
                
                this.actualFrameList.Remove(frame);
                this.FrameList.Remove(index);
				foreach (System.Windows.Controls.ListBox box in boxList)
				{
					((System.Windows.Controls.Image)box.Items[listindex]).Source = null;
					box.Items.RemoveAt(listindex);
				}
				UpdateToolTip();

            }
        }

        /// <summary>
        /// A deleted page also goes to the clipboard and can be pasted back. Its index is placed in
        /// RubbishBin, and a paste takes it out again.
        /// </summary>
        public void RemoveFrameAt(int position)
        {

			if (position < 0 || position >= actualFrameList.Count)
			{
				return;
			}
			GC.Collect();
            this.cutFrameBorad = actualFrameList[position];
			this.actualFrameList.RemoveAt(position);
            // The number must be read before FrameList.RemoveAt below, which shifts later entries
            // down.
            this.RubbishBin.Add(FrameList[position]);
            this.FrameList.RemoveAt(position);
			foreach (System.Windows.Controls.ListBox box in boxList)
			{
				((System.Windows.Controls.Image)box.Items[position]).Source = null;
				box.Items.RemoveAt(position);
			}
			UpdateToolTip();

        }

		/// <summary>
		/// Keeps at most two pages in memory: the one asked for and the one asked for before it.
		/// Every other loaded page is flushed and its previews redrawn from .pre files. For
		/// requests 0, then 3, then 5: on the call for 5, page 0 is flushed, page 3 is kept and its
		/// preview redrawn, and lastposition becomes 5. The requested page is not loaded here.
		/// </summary>
		private void ClearOtherFrame(int position)
		{
			if (actualFrameList == null)
			{
				// If pages were never built, they are built from their files first so the loop has
				// pages to walk.
				this.LoadFrameFromFile();
			}
			for (int i = 0; i < actualFrameList.Count; i++)
			{
				if (i != position && i != lastposition && !actualFrameList[i].IsClear)
				{
                    actualFrameList[i].IsClear = true;
					UpdatePreview(i, -1);
				}
			}
			if (lastposition!=-1)
			{ 
				UpdatePreview(lastposition, -1);
			}
			lastposition = position;
		}

		/// <summary>
		/// Returns the page's two layers blended, from memory or from its layer files (see
		/// GetBlendImageData). There is no range check, so a bad position throws.
		/// </summary>
		public byte[] GetBlendData(int position)
		{
			return actualFrameList[position].GetBlendImageData();
		}

		/// <summary>
		/// Returns null for a position outside the page order, or when no page could be built. Each
		/// call also changes which pages stay in memory, through ClearOtherFrame.
		/// </summary>
		public OneFrame GetOneFrame(int position)
		{
			if (position >= FrameList.Count || position < 0)
			{
				return null;
			}
			this.ClearOtherFrame(position);
			if (this.actualFrameList.Count == 0)
				return null;
			return this.actualFrameList[position];
			
		}

        /// <summary>
        /// Swaps the page with the next one; returns false for the last page or a bad position. The
        /// ListBox step takes the item after position and reinserts it at position: items A B C
        /// with position 0 become B A C.
        /// </summary>
        public bool MoveForward(int position)
        {
			if (position < 0 || position >= FrameList.Count)
			{
				return false;
			}
            {
                if (position == FrameList.Count - 1)
                {
                    return false;
                }
                int i = FrameList[position];
                FrameList[position] = FrameList[position + 1];
                FrameList[position + 1] = i;
                OneFrame frame = this.actualFrameList[position];
                this.actualFrameList[position] = this.actualFrameList[position + 1];
                this.actualFrameList[position + 1] = frame;
				foreach (System.Windows.Controls.ListBox box in boxList)
				{
					System.Windows.Controls.Image image = (System.Windows.Controls.Image)box.Items[position + 1];
					box.Items.RemoveAt(position + 1);
					box.Items.Insert(position, image);
					image = null;
				}
				UpdateToolTip();
                
                return true;
            }
        }

        /// <summary>
        /// Swaps the page with the previous one; returns false for the first page or a bad
        /// position. With items A B C and position 2, B is taken out of index 1 and reinserted at
        /// 2, giving A C B.
        /// </summary>
        public bool MoveBack(int position)
		{
			if (position < 0 || position >= FrameList.Count)
			{
				return false;
			}
            {
                if (position == 0)
                {
                    return false;
                }
                int i = FrameList[position];
                FrameList[position] = this.FrameList[position - 1];
                FrameList[position - 1] = i;
                OneFrame frame = this.actualFrameList[position];
                this.actualFrameList[position] = this.actualFrameList[position - 1];
                this.actualFrameList[position - 1] = frame;
				
				foreach (System.Windows.Controls.ListBox box in boxList)
				{
					System.Windows.Controls.Image image = (System.Windows.Controls.Image)box.Items[position-1];
					box.Items.RemoveAt(position-1);
					box.Items.Insert(position, image);
					image = null;
				}
				UpdateToolTip();
            }
			return true;
        }

		/// <summary>
		/// File number holding the page's latest content: its temporary number while one exists,
		/// else its own number. Returns -1 when pages are not loaded.
		/// </summary>
		public int GetPositionIndex(int position)
		{
			if (actualFrameList != null)
			{ 
				return actualFrameList[position].GetLastIndex();
			}
			return -1;
		}

        /// <summary>
        /// Lists GetLastIndex of each loaded page in order. Pages with a temporary number
        /// contribute that number, so the result can differ from FrameList. Needs the pages loaded.
        /// </summary>
        public List<int> GetFrameListState()
        {
            List<int> outFrameList = new List<int>();
			foreach (OneFrame frame in actualFrameList)
			{
				outFrameList.Add(frame.GetLastIndex());
			}
            return outFrameList;
        }

		public List<OneFrame> GetactualFrameListState()
		{
            if (actualFrameList == null)
            {
                this.LoadFrameFromFile();
            }
			return actualFrameList;
		}

        /// <summary>
        /// Returns the list itself, not a copy, so changes made by the caller change this diary.
        /// </summary>
        public List<int> GetRubbishBinState()
        {
            return RubbishBin;
        }

        /// <summary>
        /// Flushes every loaded page, then takes the caller's list as is. The preview ListBoxes and
        /// the other lists are not adjusted here; the next two methods follow the same pattern.
        /// </summary>
        public void ReplaceFrameList(List<int> frameList)
        {
            this.ClearCache();
            FrameList = frameList;
        }

        public void ReplaceRubbishBin(List<int> rubbishbin)
        {
            this.ClearCache();
            this.RubbishBin = rubbishbin;

        }

        public void ReplaceactualFrameList(List<OneFrame> frameList)
        {
            this.ClearCache();
            this.actualFrameList = frameList;
        }



        /// <summary>
        /// Returns the smallest non-negative number not in FrameList, RubbishBin or BaoLiu, and
        /// reserves it in BaoLiu. With FrameList [0, 2], RubbishBin [1] and BaoLiu [0, 2], the loop
        /// passes 0, 1 and 2 and returns 3. Each call scans from 0, so the cost grows with the
        /// number of pages.
        /// </summary>
        private int GetUnUsedIndex()
        {
            int index=0;
            for (; FrameList.Contains(index) || RubbishBin.Contains(index) || BaoLiu.Contains(index); index++) { }
			BaoLiu.Add(index);
            return index;
        }

        /// <summary>
        /// Deletes index.p, index_lay0.p and index_lay1.p in the diary folder, skipping any that
        /// are absent.
        /// </summary>
        private void DeleteFrameInFile(int index)
        {
            String filename = this.directory + "\\" + index + ".p";
            FileInfo file = new FileInfo(filename);
            if (file.Exists)
            {
                file.Delete();
            }
            for (int layerIndex = 0; layerIndex < layCount; layerIndex++)
            {
                String layername = this.directory + "\\" + index + "_lay" + layerIndex + ".p";
                file = new FileInfo(layername);
                if (file.Exists)
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Deletes index.p and the layer files index_l0 and index_l1, the names SaveFrame writes,
        /// skipping absent ones. The .pre file is not touched.
        /// </summary>
        private void DeleteFileInHardDisk(int index)
        {
            String filename = this.directory + "\\" + index + ".p";
            FileInfo file = new FileInfo(filename);
            if (file.Exists)
            {
                file.Delete();
            }
            for (int layerIndex = 0; layerIndex < layCount; layerIndex++)
            {
                String layername = this.directory + "\\" + index + "_l" + layerIndex;
                file = new FileInfo(layername);
                if (file.Exists)
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Writes every setting as an attribute of one UserData element under an Application root,
        /// then stores the XML text through SaveString2File. Each save sets lastRevisedTime to now
        /// and replaces uuid with a new one, so preview file names built from uuid change too.
        /// </summary>
        public void SaveDialyToDescriptionFile()
        {
            XmlDocument doc = new XmlDocument();

            //create root element
            XmlNode root = doc.CreateElement("Application");

            //append children to root element
            XmlElement userKey = doc.CreateElement("UserData");
            userKey.SetAttribute("userName", userName);
            userKey.SetAttribute("userPassWord", userPassWord);

            userKey.SetAttribute("createTime", createTime.ToString());
            this.lastRevisedTime = System.DateTime.Now; ;
            userKey.SetAttribute("lastRevisedTime", lastRevisedTime.ToString());
            userKey.SetAttribute("asFrontPage", asFrontPage.ToString());
            userKey.SetAttribute("name", name);
            userKey.SetAttribute("directory", directory);
            userKey.SetAttribute("width", width.ToString());
            userKey.SetAttribute("height", height.ToString());
            userKey.SetAttribute("indexSeq", this.GerenteIndexStream());
            if (this.authority == Authority.PRIVATE_DIALY)
            {
                userKey.SetAttribute("authority", "Private");
            }
            else
            {
                userKey.SetAttribute("authority", "Public");
            }
            this.uuid = System.Guid.NewGuid().ToString();
            userKey.SetAttribute("uuid", this.uuid);
            userKey.SetAttribute("Rank", this.Rank.ToString());
            userKey.SetAttribute("type", this.type.ToString());
            userKey.SetAttribute("displayName", this.displayName);
            userKey.SetAttribute("RecordingFrameRate", RecordingFrameRate.ToString());
            root.AppendChild(userKey);
            doc.AppendChild(root);
            SaveString2File(doc.InnerXml, this.directory + "\\" + DialyDescripitionFile);
        }

		/// <summary>
		/// Passes the whole text through JhEncrypt.Encrypt, then replaces the file. A failed write
		/// is shown in a message box and is not reported to the caller.
		/// </summary>
		private void SaveString2File(string str,string filename)
        {
			string encrypted = JhEncrypt.Encrypt(str);
			try
			{
				FileInfo file = new FileInfo(filename);
				if (file.Exists)
				{
					file.Delete();
				}
				StreamWriter writer = file.CreateText();
				writer.Write(encrypted);
				writer.Close();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.ToString());
			}

        }

        /// <summary>
        /// Joins the page numbers with a space after each: [3, 0, 5] gives "3 0 5 ", and an empty
        /// list gives an empty string.
        /// </summary>
        private string GerenteIndexStream()
        {
            string str = "";
            foreach (int i in FrameList)
            {
                str += i.ToString();
                str += ' ';
            }
            return str;
        }

        /// <summary>
        /// Rebuilds FrameList from space-separated numbers. The trailing space leaves an empty last
        /// piece, which Int32.Parse rejects and the catch skips, so "3 0 5 " gives [3, 0, 5]. A
        /// number is kept only if its .p file exists in the folder. DeleteExtraFile then removes
        /// page files whose numbers were not kept.
        /// </summary>
        private void ParseIndexStream(string indexStream)
        {
            string[] indexList = indexStream.Split(' ');
            FrameList.Clear();
            foreach (String i in indexList)
            {
                try
                {
                    int index = Int32.Parse(i);
                    FrameList.Add(index);


                    foreach (int j in FrameList)
                    {
                        String filename = this.directory + "\\" + j + ".p";
                        if (!File.Exists(filename))
                        {
                            FrameList.Remove(j);
                        }
                    }
                }
                catch (Exception e)
                {
                    continue;
                }
            }
            DeleteExtraFile();
        }

        /// <summary>
        /// Deletes .p and .pre files whose leading number is not in FrameList, those whose name
        /// does not start with a number, and any .tmp file. With FrameList [0, 1], the files
        /// 1003.pre and x.p are deleted and 1.p is kept. This also removes leftover temporary .p
        /// and .pre files numbered from 1000. Layer files ending in _l0 or _l1 do not match and
        /// stay.
        /// </summary>
        private void DeleteExtraFile()
        {
            if (System.IO.Directory.Exists(directory + "\\"))
            {
                foreach (string entry in System.IO.Directory.GetFileSystemEntries(directory + "\\"))
                {
                    if (System.IO.File.Exists(entry))
                    {
                        FileInfo f = new FileInfo(entry);
                        // The page number is the whole number before the first '_' or '.', as in
                        // "12.p", "12_lay0.p" and "12.pre".
                        if (f.Name.EndsWith(".p") || f.Name.EndsWith("lay1.p") || f.Name.EndsWith("lay0.p") || f.Name.EndsWith(".pre"))
                        {
                            string[] strs = f.Name.Split('_', '.');
                            try
                            {
                                int id = Int32.Parse(strs[0]);
                                if (!FrameList.Contains(id))
                                {
                                    System.IO.File.Delete(entry);
                                }
                            }
                            catch (Exception e)
                            {
                                System.IO.File.Delete(entry);
                            }
                        }
                        if (f.Name.EndsWith(".tmp"))
                        {
                            System.IO.File.Delete(entry);
                        }

                    }
                }
            }
        }

		/// <summary>
		/// Returns an empty string for a missing or empty file. Otherwise it joins the lines
		/// without line breaks and returns JhEncrypt.Decrypt of the result. An empty result makes
		/// LoadXml throw, so the load reports false.
		/// </summary>
		private string readFile(string filename)
        {
            FileInfo file = new FileInfo(filename);
            if (!file.Exists)
            {
                return "";
            }
            else
            {
                FileStream stream = file.OpenRead();
                StreamReader reader = new StreamReader(stream);
                string str = "";
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    str += line;
                }
                if (str.Equals(""))
                {
                    return "";
                }

                reader.Close();
                return JhEncrypt.Decrypt(str);
            }
        }

        /// <summary>
        /// Returns false when the folder is missing or the text cannot be decrypted, parsed or
        /// converted; fields read before the failing attribute keep their new values. Each child
        /// element of the root is read in turn, so the last one wins. The stored directory
        /// attribute is not read, so the diary keeps the folder path it was opened with.
        /// </summary>
        private bool LoadDialyFromDecritionFile()
        {
            if (!Directory.Exists(directory + "\\"))
            {
                return false;
            }
            string filename = directory + "\\" + Diary.DialyDescripitionFile;
            XmlDocument doc = new XmlDocument();
            try
            {
                string str = readFile(filename);

                doc.LoadXml(str);

                XmlNode root = doc.FirstChild;
                foreach (System.Xml.XmlElement userKey in root)
                {

                    userName = userKey.GetAttribute("userName");
                    userPassWord = userKey.GetAttribute("userPassWord");
                    createTime = System.DateTime.Parse(userKey.GetAttribute("createTime"));
                    lastRevisedTime = System.DateTime.Parse(userKey.GetAttribute("lastRevisedTime"));
                    asFrontPage = Boolean.Parse(userKey.GetAttribute("asFrontPage"));
                    name = userKey.GetAttribute("name");
                    this.uuid = userKey.GetAttribute("uuid");
                    width = Int32.Parse(userKey.GetAttribute("width"));
                    height = Int32.Parse(userKey.GetAttribute("height"));
                    string indexStream = userKey.GetAttribute("indexSeq");
                    // ParseIndexStream runs partway through the read and deletes unlisted page
                    // files at once, even if a later attribute then fails.
                    this.ParseIndexStream(indexStream);
                    string authorityStr = userKey.GetAttribute("authority");
                    this.Rank = Int32.Parse(userKey.GetAttribute("Rank"));
                    this.type = Int32.Parse(userKey.GetAttribute("type"));
                    this.displayName = userKey.GetAttribute("displayName");

                    if (authorityStr.Equals("Private"))
                    {
                        this.authority = Authority.PRIVATE_DIALY;
                    }
                    else
                    {
                        this.authority = Authority.PUBLIC_DIALY;
                    }
                    this.RecordingFrameRate = Int32.Parse(userKey.GetAttribute("RecordingFrameRate"));
                }
                doc = null;
                return true;
            }
            catch
            {
                doc = null;
                return false;
            }
        }

        /// <summary>
        /// Deletes only files ending in _l0, _l1, .wav, .des, .p or .pre, ignoring errors file by
        /// file, then tries to remove the folder without recursion. If any other file or a
        /// subfolder remains, Directory.Delete throws and the catch leaves the folder in place.
        /// </summary>
        private void DeleteFolder(string dir)
        {
            if (Directory.Exists(dir)) //如果存在这个文件夹删除之
            {
                foreach (string d in Directory.GetFileSystemEntries(dir))
                {

                    if (File.Exists(d))
                    {
                        if (d.EndsWith("_l0") || d.EndsWith("_l1") || d.EndsWith(".wav")
                            || d.EndsWith(".des") || d.EndsWith(".p") || d.EndsWith(".pre"))
                        {
                            try
                            {
                                File.Delete(d);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                try
                {
                    Directory.Delete(dir, false); //删除空文件夹
                }
                catch (Exception ) //文件夹非空时异常
                {
                }
            }

        }
        /// <summary>
        /// Checks whether a record.back file exists in the diary folder; the two methods below do
        /// the same for record.fore and record.meg.
        /// </summary>
        private bool IsBackgroudRecordExist()
        {
            FileInfo file = new FileInfo(directory + "/" + "record.back");
            if (file.Exists)
            {
                return true;
            }
            return false;
        }

        private bool IsForeGroundRecordExist()
        {
            FileInfo file = new FileInfo(directory + "/" + "record.fore");
            if (file.Exists)
            {
                return true;
            }
            return false;
        }

        private bool IsMergedRecordExist()
        {
            FileInfo file = new FileInfo(directory + "/" + "record.meg");
            if (file.Exists)
            {
                return true;
            }
            return false;
        }

		//------------------------------------------------------
		private static int preIndex = 0;
		/// <summary>
		/// One page: two BGRA byte layers with widthStep = width * 4 bytes per row, with
		/// paintLayerBmp1 drawn over paintLayerBmp2. Pixels live either in memory (IsClear false)
		/// or in files. The files are the temporary set numbered myTmpIndex while one exists, else
		/// the saved set numbered frameIdx. Each set has four files: _l0 and _l1 layer PNGs, a .p
		/// image flattened over white, and a 40x40 .pre thumbnail.
		/// </summary>
		public class OneFrame
        {
            /// <summary>
            /// -1 marks a clipboard copy made by CloneFrame(); otherwise this is the page's number
            /// in the diary.
            /// </summary>
            public int frameIdx = -1;
            /// <summary>
            /// While false, Save2File writes nothing and SaveFrame returns at once.
            /// </summary>
            public bool isDirty = false;
			
            public int width = 640;

            public int height = 480;

 
            /// <summary>
            /// paintLayerBmp1 is the top layer and paintLayerBmp2 the bottom one. Both are null
            /// while the page is cleared after a save or flush.
            /// </summary>
            public byte[] paintLayerBmp1;
            public byte[] paintLayerBmp2;

            public int widthStep;

            public string directory = null;
            

            /// <summary>
            /// Set only by the file-based constructor, from CheckFile.
            /// </summary>
            public bool FileOk;

			/// <summary>
			/// Shared by all pages of all diaries in the process; it starts at 1000 and advances on
			/// each use.
			/// </summary>
			public static int UnusedTmpIndex = 1000;

			/// <summary>
			/// -1 when no temporary files exist; otherwise the number of the temporary file set.
			/// The in-memory constructors take one at once, and SaveFrame and UnSaveFrame reset it.
			/// </summary>
			public int myTmpIndex = -1;

			~OneFrame()
			{
				this.paintLayerBmp1 = null;
				this.paintLayerBmp2 = null;
				this.isClear = true;
			}
			
            /// <summary>
            /// Starts true; the constructors that fill pixels set it false.
            /// </summary>
            private bool isClear = true;

			/// <summary>
			/// Setting true writes the pixels to temporary files and frees them; if the write fails,
			/// they stay in memory. Setting false reads them back. Setting the current value again
			/// does nothing.
			/// </summary>
			public bool IsClear
			{
				set
				{
					if (value)
					{
						if (this.isClear == true)
						{
							return;
						}
						if (!this.Save2FileAndClearCache())
						{
							return;
						}
						this.isClear = value; 
					}
					else
					{
						if (this.isClear == false)
						{
							return;
						}
						// The Reload result is ignored. After a failed load the page holds zeroed
						// layers and still counts as loaded.
						this.Reload();
						this.isClear = value;
					}
				}
				get { return this.isClear; }
			}

            /// <summary>
            /// New blank page: both layers fully transparent, held in memory, dirty, and given a
            /// temporary number at once. For 480x640, widthStep is 1920 and each layer is 1,228,800
            /// bytes.
            /// </summary>
            public OneFrame(int width, int height, int frameIdx, string directory)
            {
                this.frameIdx = frameIdx;
                this.widthStep = width * 4;
                this.width = width;
                this.height = height;
                this.directory = directory;
                //--------------------------
                paintLayerBmp1 = new byte[widthStep * height];
                paintLayerBmp2 = new byte[widthStep * height];
                Clear(paintLayerBmp1, Color.FromArgb(0, 0, 0, 0), width, height);
                Clear(paintLayerBmp2, Color.FromArgb(0, 0, 0, 0), width, height);
                this.isClear = false;
                this.isDirty = true;
				myTmpIndex = UnusedTmpIndex++;
            }

            /// <summary>
            /// Copies bgImage into the top layer when it has the same size and 32 bits per pixel.
            /// On a size or format mismatch it returns early, leaving zeroed layers and the page
            /// not marked dirty.
            /// </summary>
            public OneFrame(int width, int height, int frameIdx, WriteableBitmap bgImage,string directory)
            {

                this.frameIdx = frameIdx;
                this.width = width;
                this.height = height;
                this.widthStep = width * 4;
				paintLayerBmp1 = new byte[widthStep * height];
				paintLayerBmp2 = new byte[widthStep * height];
                if (bgImage.Width != this.width || this.height != bgImage.Height)
                {
                    return ;
                }
                if (bgImage.Format.BitsPerPixel != 32)
                {
                    return ;
                }
                bgImage.CopyPixels(new Int32Rect(0, 0, width, height), paintLayerBmp1, widthStep, 0);
                this.isClear = false;
                this.isDirty = true;
				myTmpIndex = UnusedTmpIndex++;
            }

            /// <summary>
            /// Page backed by existing files. No pixels are read, and width and height keep the
            /// 640x480 defaults until the caller sets them. FileOk reports whether all four saved
            /// files exist.
            /// </summary>
            public OneFrame(string directory,int index)
            {
                this.frameIdx = index;
                this.directory = directory;
                this.isClear = true;
                FileOk = this.CheckFile();
            }

            /// <summary>
            /// Draws topLayer over botLayer into resBmp using the top alpha: channel = (a*top +
            /// (255-a)*bottom)/255, and alpha = aBottom + (255-aBottom)*aTop/255. A top blue of 200
            /// at alpha 128 over an opaque blue of 0 gives 25600/255 = 100, with alpha 255. resBmp
            /// may be botLayer itself, because each byte is read before it is written. Here x
            /// counts rows and y counts columns.
            /// </summary>
            public static void BlendBitmaps(byte[] botLayer, byte[] topLayer, byte[] resBmp, int width, int height)
            {
                uint alpha;
                uint alpha1;
                int index;

                int widthStep =4*width;
                for (int x = 0; x < height; x++)
                {
                    for (int y = 0; y < width; y++)
                    {
                        index = x * widthStep + y * 4;
                        alpha = (topLayer[index + 3]);
                        alpha1 = (botLayer[index + 3]);
                        resBmp[index] = (byte)((alpha * topLayer[index] + (255 - alpha) * botLayer[index]) / 255);
                        resBmp[index + 1] = (byte)((alpha * topLayer[index + 1] + (255 - alpha) * botLayer[index + 1]) / 255);
                        resBmp[index + 2] = (byte)((alpha * topLayer[index + 2] + (255 - alpha) * botLayer[index + 2]) / 255);
                        resBmp[index + 3] = (byte)((alpha1 + (255 - alpha1) * alpha / 255));
                    }
                }

            }

            /// <summary>
            /// True only when _l0, _l1, .p and .pre all exist under frameIdx; the temporary set is
            /// not checked.
            /// </summary>
            public bool CheckFile()
            {
                String layer0File = directory + "\\" + frameIdx + "_l0";
                String layer1File = directory + "\\" + frameIdx + "_l1";
				String flatFile = directory + "\\" + frameIdx + ".p";
				String previewFile = directory + "\\" + frameIdx + ".pre";
                return File.Exists(layer0File) && File.Exists(layer1File) && File.Exists(flatFile) && File.Exists(previewFile);
            }

            /// <summary>
            /// Fills every pixel in B, G, R, A byte order, the Bgra32 layout used by all pages.
            /// </summary>
            private static void Clear(byte[] bitmap, Color color,int width,int height)
            { 
                byte r=color.R;
				byte g = color.G; byte b = color.B; byte a = color.A;
                int index;
                int widthStep = width * 4;
               
                for (int x = 0; x < height; x++)
                {
                    for (int y = 0; y < width; y++)
                    {
                        index = x * widthStep + y * 4;
                        bitmap[index] = b;
                        bitmap[index + 1] = g;
                        bitmap[index + 2] = r;
                        bitmap[index + 3] = a;

                    }
                }
            
            }


            /// <summary>
            /// Shrinks two full-size layers by nearest sampling and blends layer2 over layer1 with
            /// the BlendBitmaps formula. Output pixel (x, y) reads row x*height/PreviewHeight and
            /// column y*width/PreviewWidth, so for 480x640 into 40x40, output (1, 1) reads row 16,
            /// column 12. resBmp must hold PreviewWidth*4*PreviewHeight bytes.
            /// </summary>
            public static void BlendPreview(byte[] layer1, byte[] layer2, byte[] resBmp, int width, int height,int PreviewWidth,int PreviewHeight)
            {
                uint alpha;
                uint alpha1;
                int index;
                int index1;
                int widthStep = width *4;
                int widthStep1 = PreviewWidth *4;
				int width1 = width / PreviewWidth;
				int height1 = height / PreviewHeight;
                for (int x = 0; x < PreviewHeight; x++)
                {
                    for (int y = 0; y < PreviewWidth; y++)
                    {
                        int x1 = (int)(((double)x / (double)PreviewHeight) * height);
                        int y1 = (int)(((double)y / (double)PreviewWidth) * width);
                        index1 = x1 * widthStep + y1 * 4;
                        index = x * widthStep1 + y * 4;


                        alpha = (layer2[index1 + 3]);
                        alpha1 = (layer1[index1 + 3]);
                        resBmp[index] = (byte)((alpha * layer2[index1] + (255 - alpha) * layer1[index1]) / 255);
                        resBmp[index + 1] = (byte)((alpha * layer2[index1 + 1] + (255 - alpha) * layer1[index1 + 1]) / 255);
                        resBmp[index + 2] = (byte)((alpha * layer2[index1 + 2] + (255 - alpha) * layer1[index1 + 2]) / 255);
                        resBmp[index + 3] = (byte)((alpha1 + (255 - alpha1) * alpha / 255));


                    }
                }
            }

            /// <summary>
            /// Writes the in-memory pixels to the temporary file set, taking a temporary number
            /// first if none exists; nothing is written when the page is not dirty. The page stays
            /// dirty, so SaveFrame later copies these files over the saved ones. Any exception
            /// gives false.
            /// </summary>
            private bool Save2File()
            {
				if (!isDirty)
				{
					return true;
				}
				
				if (this.myTmpIndex == -1)
				{
					this.myTmpIndex = UnusedTmpIndex++;
				}
                try
                {
                    WriteableBitmap writeBmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
                    writeBmp.WritePixels(new Int32Rect(0, 0, width, height), paintLayerBmp1, widthStep, 0);

                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(writeBmp));
                    FileStream imageFile = new FileStream(directory + "\\" + myTmpIndex + "_l0", FileMode.Create,FileAccess.ReadWrite,FileShare.ReadWrite);
                    encoder.Save(imageFile);
                    imageFile.Close();
                    encoder = new PngBitmapEncoder();
                    writeBmp.WritePixels(new Int32Rect(0, 0, width, height), paintLayerBmp2, widthStep, 0);
                    encoder.Frames.Add(BitmapFrame.Create(writeBmp));
                    imageFile = new FileStream(directory + "\\" + myTmpIndex + "_l1", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    encoder.Save(imageFile);
                    imageFile.Close();

                    encoder = new PngBitmapEncoder();
                    // The flattened image starts as opaque white (every byte 255). Layer 2 is
                    // drawn over it into bmp1, then layer 1 over bmp1 in place.
                    byte[] bmp1 = new byte[widthStep * height];

                    byte[] bmp2 = new byte[widthStep * height];
                    for (int i = 0; i < widthStep * height; i++)
                    {
                        bmp2[i] = 255;
                    }
                    BlendBitmaps(bmp2, paintLayerBmp2, bmp1, width, height);
                    BlendBitmaps(bmp1, paintLayerBmp1, bmp1, width, height);
                    writeBmp.WritePixels(new Int32Rect(0, 0, width, height), bmp1, widthStep, 0);
                    encoder.Frames.Add(BitmapFrame.Create(writeBmp));
                    imageFile = new FileStream(directory + "\\" + myTmpIndex + ".p", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    encoder.Save(imageFile);
                    imageFile.Close();

					encoder = new PngBitmapEncoder();
					// Scales to 40x40 whatever the page size: 40/480 across for a 480-wide page,
					// and 40/640 down for a 640-high one.
					ScaleTransform transform = new ScaleTransform(40 / ((double)width), 40 / ((double)height));
					TransformedBitmap newSource = new TransformedBitmap(writeBmp, transform);
					encoder.Frames.Add(BitmapFrame.Create(newSource));
					imageFile = new FileStream(directory + "\\" + myTmpIndex + ".pre", FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
					encoder.Save(imageFile);
					imageFile.Close();
					PreviewChange();
					bmp1 = null;
					bmp2 = null;
                    return true; ;
                }
                catch (Exception e)
                {
                    return false;
                }
            }

            /// <summary>
            /// Reads both layer PNGs, from the temporary set if one exists, else from the saved
            /// set. On failure it shows a message, leaves zeroed layers sized from the current
            /// width and height, still marks the page loaded, and returns false.
            /// </summary>
            private bool Load4Frame()
            {
                try
                {
					int tmpIndex;
					if (myTmpIndex == -1)
					{
						tmpIndex = frameIdx;
					}
					else
					{ 
						tmpIndex = myTmpIndex;
					}

                    String filename = directory + "\\" + tmpIndex + "_l0";
                    String filename1 = directory + "\\" + tmpIndex + "_l1";


                    WriteableBitmap wBmp;
                    FileStream fStre = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    PngBitmapDecoder decoder = new PngBitmapDecoder(fStre, BitmapCreateOptions.None,BitmapCacheOption.Default);
                    wBmp = new WriteableBitmap(decoder.Frames[0]);
                    fStre.Close();
                    width = (int)wBmp.Width;
                    // The size comes from the file and replaces whatever the diary set.
                    height = (int)wBmp.Height;
                    widthStep = width * 4;
                    paintLayerBmp1 = new byte[widthStep * height];
                    wBmp.CopyPixels(paintLayerBmp1, widthStep, 0);


                    fStre = new FileStream(filename1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    decoder = new PngBitmapDecoder(fStre, BitmapCreateOptions.None, BitmapCacheOption.Default);
                    wBmp = new WriteableBitmap(decoder.Frames[0]);
                    fStre.Close();
                    paintLayerBmp2 = new byte[widthStep * height];
                    wBmp.CopyPixels(paintLayerBmp2, widthStep, 0);
                    wBmp = null;

                    this.isClear = false;
                    return true;
                }
                catch (Exception e)
                {
                    MessageBox.Show("savefile false");
                    paintLayerBmp1 = new byte[widthStep * height];
                    paintLayerBmp2 = new byte[widthStep * height];
                    this.isClear = false;
                    return false;
                }
            }

			/// <summary>
			/// If the pixels were already flushed to temporary files, those are copied over the
			/// real files. If they are still in memory, they are encoded straight into the real
			/// files. Either way, the temporary files are deleted afterwards and the page ends
			/// clean, unless encoding fails.
			/// </summary>
			public void SaveFrame()
			{
				if (!isDirty)
				{
					return;
				}

				//true when it is a newchanged file
				if ((this.myTmpIndex != -1) && (isClear))
				{
					//save from left to right to ensure consistence
					System.IO.File.Copy(directory + "\\" + this.myTmpIndex + "_l0", directory + "\\" + frameIdx + "_l0", true);
					System.IO.File.Copy(directory + "\\" + this.myTmpIndex + "_l1", directory + "\\" + frameIdx + "_l1", true);
					System.IO.File.Copy(directory + "\\" + this.myTmpIndex + ".p", directory + "\\" + frameIdx + ".p", true);
					System.IO.File.Copy(directory + "\\" + this.myTmpIndex + ".pre", directory + "\\" + frameIdx + ".pre", true);
				}
				else if (!isClear)
				{
					// A loaded page without layers cannot be encoded, so this throws with the
					// temporary number and the state in the message.
					if (paintLayerBmp1 == null || paintLayerBmp2 == null)
					{
                        throw new Exception("tmpIndex="+this.myTmpIndex+",isClear="+isClear.ToString());
					}
					else
					{
						try
						{
							// Same encoding as Save2File, but into the saved names numbered
							// frameIdx; the pixels are released afterwards.
							WriteableBitmap writeBmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
							writeBmp.WritePixels(new Int32Rect(0, 0, width, height), paintLayerBmp1, widthStep, 0);
							PngBitmapEncoder encoder = new PngBitmapEncoder();
							encoder.Frames.Add(BitmapFrame.Create(writeBmp));
							FileStream imageFile = new FileStream(directory + "\\" + frameIdx + "_l0", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
							encoder.Save(imageFile);
							imageFile.Close();
							encoder = new PngBitmapEncoder();
							writeBmp.WritePixels(new Int32Rect(0, 0, width, height), paintLayerBmp2, widthStep, 0);
							encoder.Frames.Add(BitmapFrame.Create(writeBmp));
							imageFile = new FileStream(directory + "\\" + frameIdx + "_l1", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
							encoder.Save(imageFile);
							imageFile.Close();

							encoder = new PngBitmapEncoder();
							byte[] bmp1 = new byte[widthStep * height];

							byte[] bmp2 = new byte[widthStep * height];
							for (int i = 0; i < widthStep * height; i++)
							{
								bmp2[i] = 255;
							}
							BlendBitmaps(bmp2, paintLayerBmp2, bmp1, width, height);
							BlendBitmaps(bmp1, paintLayerBmp1, bmp1, width, height);
							writeBmp.WritePixels(new Int32Rect(0, 0, width, height), bmp1, widthStep, 0);
							encoder.Frames.Add(BitmapFrame.Create(writeBmp));
							imageFile = new FileStream(directory + "\\" + frameIdx + ".p", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
							encoder.Save(imageFile);
							imageFile.Close();

							encoder = new PngBitmapEncoder();
							ScaleTransform transform = new ScaleTransform(40 / ((double)width), 40 / ((double)height));
							TransformedBitmap newSource = new TransformedBitmap(writeBmp, transform);
							encoder.Frames.Add(BitmapFrame.Create(newSource));
  							imageFile = new FileStream(directory + "\\" + frameIdx + ".pre", FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
							encoder.Save(imageFile);
							imageFile.Close();
							this.paintLayerBmp1 = null;
                            this.paintLayerBmp2 = null;
                            this.isClear = true;

						}
						catch
						{
							// A failed write keeps the pixels, the temporary files and the dirty mark.
							return;
						}
					}
				}
				// Reached after copying or encoding, and also when the page is dirty, cleared and
				// has no temporary number. The temporary set is then removed and the page counts
				// as saved.
				if (this.myTmpIndex != -1)
				{
					try
					{
						System.IO.File.Delete(directory + "\\" + this.myTmpIndex + "_l0");
						System.IO.File.Delete(directory + "\\" + this.myTmpIndex + "_l1");
						System.IO.File.Delete(directory + "\\" + this.myTmpIndex + ".p");
						System.IO.File.Delete(directory + "\\" + this.myTmpIndex + ".pre");
					}
					catch
					{ }
				}
				this.myTmpIndex = -1;
				isDirty = false;
			}

			/// <summary>
			/// Deletes the temporary file set and forgets it, clearing the dirty mark only in that
			/// case; in-memory pixels are kept. Delete errors are ignored.
			/// </summary>
			public void UnSaveFrame()
			{
				if (this.myTmpIndex != -1)
				{
					try
					{
						System.IO.File.Delete(directory + "\\" + this.myTmpIndex + "_l0");
						System.IO.File.Delete(directory + "\\" + this.myTmpIndex + "_l1");
						System.IO.File.Delete(directory + "\\" + this.myTmpIndex + ".p");
						System.IO.File.Delete(directory + "\\" + this.myTmpIndex + ".pre");
					}
					catch (Exception e)
					{
					}
					this.myTmpIndex = -1;
					isDirty = false;
				}

			}


			/// <summary>
			/// The page is loaded if it was cleared, and stays loaded afterwards. The first layer
			/// is blended over the second, without a white backing.
			/// </summary>
			public bool ExportJPGFile(string filename)
			{
				if (isClear)
				{
					this.Reload();
				}
				try
				{
					byte[] outF = new byte[paintLayerBmp1.Length];
					BlendBitmaps(paintLayerBmp2, paintLayerBmp1, outF, width, height);
					WriteableBitmap writeBmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
					writeBmp.WritePixels(new Int32Rect(0, 0, width, height), outF, width * 4, 0);
					writeBmp.Freeze();

					FileStream imageFile = new FileStream(filename,FileMode.OpenOrCreate,FileAccess.Write,FileShare.ReadWrite);
					JpegBitmapEncoder Jencoder = new JpegBitmapEncoder();
					// QualityLevel runs from 1 to 100, so 10 gives a small, heavily compressed
					// file.
					Jencoder.QualityLevel = 10;
					Jencoder.Frames.Add(BitmapFrame.Create(writeBmp));
					Jencoder.Save(imageFile);
					imageFile.Close();
					return true;
				}
				catch (Exception e)
				{
					return false;
				}

			}

			
			/// <summary>
			/// Frees pixel memory after writing. After a failed write the pixels stay in memory
			/// and false is returned.
			/// </summary>
			private bool Save2FileAndClearCache()
            {
                // An already cleared page returns true with nothing written.
                if (!isClear)
                {
                    if (!this.Save2File())
                    {
                        return false;
                    }
                    this.paintLayerBmp1 = null;
                    this.paintLayerBmp2 = null;
                    this.isClear = true;
                    GC.Collect();
                }
                return true;
            }
            
            private bool Reload()
            {
                return this.Load4Frame();
            }

			//------------------------------------------------------
			public void PreviewChange()
			{ 
			}
			//------------------------------------------------------
			public BitmapSource GetPreviewImage()
			{
				// Returns a frozen thumbnail. A cleared page decodes its .pre file from the
				// temporary set if one exists, else from the saved set, and throws if that file is
				// missing. A loaded page is drawn from memory at 40x40 without the white backing,
				// so empty areas stay transparent.
				int tmpIndex;
				if (myTmpIndex == -1)
				{
					tmpIndex = frameIdx;
				}
				else
				{
					tmpIndex = myTmpIndex;
				}
				if (isClear)
				{
					FileStream file = new FileStream(directory + @"\" + tmpIndex + ".pre", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					PngBitmapDecoder decoder = new PngBitmapDecoder(file, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
					BitmapSource bmp = new WriteableBitmap(decoder.Frames[0]);
					decoder = null;
					file.Close();
					// Freezing makes the bitmap immutable, so WPF can share it and other threads
					// can read it.
					bmp.Freeze();
					return bmp;
				}
				else
				{
					int width = 40;
					int height = 40;
					int widthStep = width * 4;
					BitmapSource bmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
					byte[] toShow = new byte[widthStep * height];
					BlendPreview(paintLayerBmp2, paintLayerBmp1, toShow, this.width, this.height, width, height);
					((WriteableBitmap)bmp).WritePixels(new Int32Rect(0, 0, width, height), toShow, widthStep, 0);
					toShow = null;
					bmp.Freeze();
					GC.Collect();
					return bmp;
				}
				
			}

			//------------------------------------------------------

			public byte[] GetBlendImageData()
            {
				// Returns layer 1 blended over layer 2 without white backing, as width*4*height
				// bytes. A cleared page decodes both layer files from the temporary or saved set;
				// if decoding fails, the returned array stays all zero, which is fully
				// transparent. File-built pages take this.width and this.height from the diary.
				int tmpIndex;
				if (myTmpIndex == -1)
				{
					tmpIndex = frameIdx;
				}
				else
				{
					tmpIndex = myTmpIndex;
				}
				
			   if (isClear)
				{
                    byte[] bmp2 = new byte[this.width * 4 * this.height];
					byte[] bmp1 = new byte[this.width * 4 * this.height];
					byte[] blended = new byte[this.width * 4 * this.height];
					try
					{					
						FileStream fStre = new FileStream(directory + "\\" + tmpIndex + "_l0", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						PngBitmapDecoder decoder = new PngBitmapDecoder(fStre, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
						WriteableBitmap writeBmp = new WriteableBitmap(decoder.Frames[0]);
						writeBmp.Freeze();
						
						writeBmp.CopyPixels(new Int32Rect(0, 0, width, height), bmp1, width * 4, 0);
						fStre.Close();
						fStre = new FileStream(directory + "\\" + tmpIndex + "_l1", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						decoder = new PngBitmapDecoder(fStre, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
						writeBmp = new WriteableBitmap(decoder.Frames[0]);
						writeBmp.Freeze();
						
						writeBmp.CopyPixels(new Int32Rect(0, 0, width, height), bmp2, width * 4, 0);
						fStre.Close();

						Diary.OneFrame.BlendBitmaps(bmp2, bmp1, blended, width, height);
						bmp1 = null;
						bmp2 = null;
						writeBmp = null;

						
					}
					catch (Exception e)
					{
						bmp1 = null;
						bmp2 = null;
						
					}
					return blended;
                }
                else
                {
                    byte[] resBmp = new byte[this.width * 4 * this.height]; 
                    BlendBitmaps(this.paintLayerBmp2, this.paintLayerBmp1, resBmp, this.width, this.height);

                    return resBmp;
                }
            }



            /// <summary>
            /// Loads this page if it was cleared and leaves it loaded. The copy comes from the
            /// blank constructor, so it gets a temporary number and counts as dirty, and then both
            /// layers are copied in. It has no files until it is flushed or saved.
            /// </summary>
            public OneFrame CloneFrame(int newIndex)
            {
				if (isClear)
				{
					this.Reload();
					this.isClear = false;
				}
                OneFrame newFrame = new OneFrame(this.width, this.height, newIndex, directory);
                newFrame.isClear = false;
                newFrame.paintLayerBmp1 = new byte[this.widthStep * this.height];
                newFrame.paintLayerBmp2 = new byte[this.widthStep * this.height];
                this.Copy(newFrame.paintLayerBmp1, this.widthStep, new Int32Rect(0, 0, this.width, this.height), this.paintLayerBmp1, this.widthStep);
                this.Copy(newFrame.paintLayerBmp2, this.widthStep, new Int32Rect(0, 0, this.width, this.height), this.paintLayerBmp2, this.widthStep);
                newFrame.isDirty = true;
                return newFrame;

            }

            /// <summary>
            /// Clipboard copy: frameIdx -1, no temporary number and not dirty, with size and both
            /// layers copied from this page. This page is loaded if needed and stays loaded.
            /// PasteOneFrame clones the copy again under a real number.
            /// </summary>
            public OneFrame CloneFrame()
            {
                if (isClear)
                {
                    this.Reload();
                    this.isClear = false;
                }
                OneFrame newFrame = new OneFrame(directory, -1);
                newFrame.isClear = false;
                newFrame.width = this.width;
                newFrame.height = this.height;
                newFrame.widthStep = this.widthStep;
                newFrame.paintLayerBmp1 = new byte[this.widthStep * this.height];
                newFrame.paintLayerBmp2 = new byte[this.widthStep * this.height];
                this.Copy(newFrame.paintLayerBmp1, this.widthStep, new Int32Rect(0, 0, this.width, this.height), this.paintLayerBmp1, this.widthStep);
                this.Copy(newFrame.paintLayerBmp2, this.widthStep, new Int32Rect(0, 0, this.width, this.height), this.paintLayerBmp2, this.widthStep);
                return newFrame;

            }

            /// <summary>
            /// Copies rect.Height rows of DStride bytes each. Copying starts at row rect.Y and
            /// column rect.X of source and goes into dst from row 0 on. With a full-page rect and
            /// equal strides, this copies the whole layer.
            /// </summary>
            private void Copy(byte[] dst, int DStride,Int32Rect rect, byte[] source, int SStride)
            {
                int i = 0;
                int j = rect.Y;
                int index;
                int Sindex;
                while (i < rect.Height)
                {
                    index = i * DStride;
                    Sindex = j * SStride + rect.X*4;
                    for (int k = 0; k < DStride; k++)
                    {
                        dst[index + k] = source[Sindex + k];
                    }
                    i++;
                    j++;
                }
            }

            /// <summary>
            /// Deletes frameIdx.p, frameIdx.lay0 and frameIdx.lay1 in this page's folder, skipping
            /// absent files.
            /// </summary>
            public void DetoryFrame()
            {
                String filename = directory + "\\" + frameIdx + ".p";
                FileInfo file = new FileInfo(filename);
                if (file.Exists)
                {
                    file.Delete();
                }
                for (int layerIndex = 0; layerIndex < layCount; layerIndex++)
                {
                    String layername = directory + "\\" + frameIdx +  ".lay" + layerIndex;
                    file = new FileInfo(layername);
                    if (file.Exists)
                    {
                        file.Delete();
                    }
                }
            }

            /// <summary>
            /// Returns a full-size frozen image. A cleared page decodes its .p file, which is
            /// flattened over white. A loaded page is blended from memory without white backing, so
            /// empty areas look different between the two paths.
            /// </summary>
            public BitmapSource GetDisplayImage()
            {
				int tmpIndex;
				if (myTmpIndex == -1)
				{
					tmpIndex = frameIdx;
				}
				else
				{
					tmpIndex = myTmpIndex;
				}
				if (isClear)
                {
                    FileStream file = new FileStream(directory + @"\" + tmpIndex + ".p", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    PngBitmapDecoder decoder = new PngBitmapDecoder(file, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                    BitmapSource bmp = new WriteableBitmap(decoder.Frames[0]);
                    decoder = null;
                    file.Close();
					bmp.Freeze();
                    return bmp;
                }
                else
                {
                    byte[] bmp1 = new byte[this.width * 4 * this.height];
                    BlendBitmaps(this.paintLayerBmp2, this.paintLayerBmp1, bmp1, this.width, this.height);
                    BitmapSource bmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
                    ((WriteableBitmap)bmp).WritePixels(new Int32Rect(0, 0, width, height), bmp1, width * 4, 0);
                    bmp.Freeze();
                    bmp1 = null;
                    return bmp;
                }

            }
			/// <summary>
			/// Number of the files holding the latest content: the temporary number while one
			/// exists, else frameIdx.
			/// </summary>
			public int GetLastIndex()
			{
				if (this.myTmpIndex != -1)
				{
					return myTmpIndex;
				}
				else
				{
					return frameIdx;
				}
			}
        }
		//------------------------------------------------------

		public int SetPreviewListBox(ref ListBox box)
		{ 
			// Registers a ListBox for page previews and returns its slot, which UpdatePreview and
			// InvalidatePreview take as an index. The box's items are resized at once to one per
			// page, but their images stay empty until UpdatePreview fills them. A box already
			// registered keeps its slot, and null gives -1.
			if (box != null)
			{
				if(!boxList.Contains(box))
				{
					boxList.Add(box);
					updateListBox();
					return boxList.Count - 1;
				}
				return boxList.IndexOf(box);
			}
			return -1;
		}

		/// <summary>
		/// Unregisters the box. Boxes registered after it move down one slot, so slots handed out
		/// earlier shift.
		/// </summary>
		public void RemovePreviewListBox(ListBox box)
		{ 
			if (box!=null)
			{
				if(boxList.Contains(box))
				{
					boxList.Remove(box);
				}
			}
		}

		private void UpdatePreviewList()
		{ 
		}

		//functions must used belows are  UpdatePreview(int position) and  InvalidatePreview().
		public void UpdatePreview(int position,int CurrentIndex)
		{
			// Out-of-range positions are ignored. CurrentIndex -1 resizes every box and redraws
			// the position in each. Any other value redraws only that slot's box, resizing it
			// first if its item count differs from the page count. Each redraw calls
			// GetPreviewImage, which reads the .pre file for a cleared page.
			if (position < 0 || position >= actualFrameList.Count)
			{
				return;
			}
			if (CurrentIndex == -1)
			{
				updateListBox();
				foreach (System.Windows.Controls.ListBox box in boxList)
				{
					((System.Windows.Controls.Image)box.Items[position]).Source = actualFrameList[position].GetPreviewImage();
				}
			}
			else
			{
				if (actualFrameList.Count != boxList[CurrentIndex].Items.Count)
				{ 
					updateListBox();
				}
				((System.Windows.Controls.Image)boxList[CurrentIndex].Items[position]).Source = actualFrameList[position].GetPreviewImage();
			}
		}

		/// <summary>
		/// Maps a file number to its list position. An unknown number gives -1, which UpdatePreview
		/// ignores.
		/// </summary>
		public void UpdatePreviewByIndex(int index,int currentIndex)
		{
			int position = this.FrameList.IndexOf(index);
			this.UpdatePreview(position,currentIndex);
		}

		

		/// <summary>
		/// Makes each box hold exactly one item per page: extra items are removed from the front,
		/// and missing ones are appended as empty Images. A box with 5 items and 3 pages loses its
		/// first two items.
		/// </summary>
		private void updateListBox()
		{			
			foreach (System.Windows.Controls.ListBox box in boxList)
			{
				while (box.Items.Count != Length)
				{
					if (box.Items.Count > Length)
					{
						box.Items.RemoveAt(0);
					}
					else
					{ 
						box.Items.Add(new System.Windows.Controls.Image());
					}
				}
			}
			this.UpdateToolTip();
		}

		/// <summary>
		/// Clears every preview image except those in slot index, releasing the bitmaps; pass -1 to
		/// clear all boxes. Boxes are resized first, so every item index exists.
		/// </summary>
		public void InvalidatePreview(int index)
		{
			updateListBox();
			for (int i = 0; i < boxList.Count; i++)
			{ 
				if(i!=index)
				{
					for (int j = 0; j < actualFrameList.Count; j++ )
					{
						((System.Windows.Controls.Image)boxList[i].Items[j]).Source = null;
					}
				}
			}	
			System.GC.Collect();
		}

		/// <summary>
		/// Clears every preview only when currentPreview holds a slot, then resets currentPreview
		/// to -1.
		/// </summary>
		private void DisableAllPreview()
		{
			if (currentPreview != -1)
			{ 
				for (int i = 0; i < boxList.Count; i++)
				{ 
					for(int j = 0; j < boxList[i].Items.Count; j++ )
					{ 
						((System.Windows.Controls.Image)boxList[i].Items[j]).Source = null;
					}
				}
			}
			System.GC.Collect();
			currentPreview = -1;
			
		}
		//------------------------------------------------------
		/// <summary>
		/// -1 is not assigned
		/// </summary>
		private int currentPreview = -1;
		private int diaryPreviewIndex = -1;


		/// <summary>
		/// List position last passed to ClearOtherFrame, which keeps that page in memory on the
		/// next call; -1 before the first call.
		/// </summary>
		private int lastposition = -1;

    }


}
