/*
 * Runs a tile-based platform game whose whole state lives in static fields: a 64 by 64 grid of
 * LevelObjects values, lists of vanishing floors and gold, the player element Bobi, one moving
 * plate and a queue of pending action strings. LoadLevel finds a level block in a text file, fills
 * the grid and puts a PictureBox per tile on MParent.groupBoxGame, at 8 pixels per cell. Each
 * DoGame call is one tick: it turns the held key into queued actions, toggles one vanishing floor,
 * runs one queued action, handles gold, doors and falling out, moves the plate and queues a fall
 * step. SaveLevel writes the current state in the same text format. MParent must be set before any
 * level or element work.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BobiPocketPC
{
	public class BobiGame
	{

		#region Some structs and vars
		/// <summary>
		/// Owning form: its groupBoxGame holds the tile pictures and its statusBar shows progress.
		/// It must be assigned before LoadLevel, PlaceElement or InitElement on an element with a
		/// Control.
		/// </summary>
		public static MainPage MParent;

		/// <summary>
		/// False while LoadLevel runs and set true at its end.
		/// </summary>
		public static bool GameLoaded		= false;
		/// <summary>
		/// True only while a DoGame tick is running.
		/// </summary>
		public static bool IsDoGame		= false;
		public static bool IsPaused		= false;

		/// <summary>
		/// Sign rule used by CheckGo: positive values are solid and block movement, while none and
		/// every negative value can be walked through. VanishFloorOn and VanishFloorOff differ only
		/// in sign, so toggling a floor flips whether it is solid.
		/// </summary>
		public enum LevelObjects:sbyte
			{	none			= 0,
				Floor			= 1,
				VanishFloorOn	= 2,
				VanishFloorOff	= -2,
				Gold			=-3,
				Door			=-4,
				Plate			=-5,
				Spin			=-6,
				Bobi			=-7
			};

		/// <summary>
		/// For facing, only the sign matters: KeyPressed treats values below none as facing left
		/// and values above as facing right. Save files store the number as is.
		/// </summary>
		public enum ElementDirections:sbyte
			{	none = 0,
				left = -1,
				up = -100,
				right = 1,
				down = 100
			};

		/// <summary>
		/// One board item. It holds grid coordinates in 8-pixel cells, a plate route in GoFrom/GoTo
		/// (-1 when unset), a facing direction, an animation frame of 0 or 1 used by Bobi, and the
		/// PictureBox drawn for it.
		/// </summary>
		public class BobiElement
		{
			public PictureBox Picture;
			public Control	  Control;
			public sbyte x					= 0;
			public sbyte y					= 0;
			public sbyte GoFromX			= -1;
			public sbyte GoFromY			= -1;
			public sbyte GoToX				= -1;
			public sbyte GoToY				= -1;
			public ElementDirections direction		= ElementDirections.none;
			public LevelObjects type		= LevelObjects.none;
			public sbyte animation		= 0;

			public BobiElement()
			{
				InitElement();
			}

			/// <summary>
			/// Resets all fields to their defaults. It then takes any Control out of the game box
			/// and disposes the Picture with its Image, so a reused element starts with nothing
			/// drawn.
			/// </summary>
			public void InitElement()
			{
				this.x				= 0;
				this.y				= 0;
				this.GoFromX		= -1;
				this.GoFromY		= -1;
				this.GoToX			= -1;
				this.GoToY			= -1;
				this.direction		= ElementDirections.none;
				this.type			= LevelObjects.none;
				this.animation		= 0;
				if (this.Control != null)
				{	BobiGame.MParent.groupBoxGame.Controls.RemoveAt(BobiGame.MParent.groupBoxGame.Controls.IndexOf(this.Control));
					this.Control = null;
				}
				if (this.Picture != null)
				{	this.Picture.Image.Dispose();
					this.Picture.Dispose();
					this.Picture = null;
				}
			}
				     
			/// <summary>
			/// Bobi uses the left images only when facing left and the right ones otherwise, with
			/// frame 1 when animation is 0 and frame 2 otherwise. Every other type maps to one
			/// fixed bitmap, and none gives an empty string.
			/// </summary>
			public string FileName {
				get {
					string retval = "";
					switch (this.type)
					{	
						case LevelObjects.Bobi:
							if (direction == ElementDirections.left)
							{	retval =  (animation == 0 ? BobiGame.RootPath + @"Graph/bobi-l1.bmp" : BobiGame.RootPath + @"Graph/bobi-l2.bmp");
								break;
							}
							retval =  (animation == 0 ? BobiGame.RootPath + @"Graph/bobi-r1.bmp" : BobiGame.RootPath + @"Graph/bobi-r2.bmp");
							break;

						case LevelObjects.Door:
							retval =  BobiGame.RootPath + @"Graph/door.bmp";
							break;

						case LevelObjects.Floor:
							retval =  BobiGame.RootPath + @"Graph/floor.bmp";
							break;

						case LevelObjects.Gold:
							retval =  BobiGame.RootPath + @"Graph/gold.bmp";
							break;

						case LevelObjects.Plate:
							retval =  BobiGame.RootPath + @"Graph/plate.bmp";
							break;

						case LevelObjects.Spin:
							retval =  BobiGame.RootPath + @"Graph/spin.bmp";
							break;

						case LevelObjects.VanishFloorOff:
						case LevelObjects.VanishFloorOn:
							retval =  BobiGame.RootPath + @"Graph/Vanish.bmp";
							break;
					}
					return retval;
				}
			}

			/// <summary>
			/// Probed cells must all be non-solid (value 0 or below). Horizontal moves probe the
			/// next two columns in both rows y and y+1, and vertical moves probe columns x-1 to x+1
			/// in row y-1 or row y+2. Example: at (5,3), moving down needs (4,5), (5,5) and (6,5)
			/// free. Any exception gives false.
			/// </summary>
			public bool CheckGo(ElementDirections cdir)
			{	try {
				switch (cdir)
				{	case ElementDirections.left:
						return (BobiGame.GetLevelElement(x-1, y) <= 0 &&
								BobiGame.GetLevelElement(x-1, y+1) <= 0 &&
								BobiGame.GetLevelElement(x-2, y) <= 0 &&
								!(BobiGame.GetLevelElement(x-2, y+1) > 0));
					case ElementDirections.right:
						return (BobiGame.GetLevelElement(x+1, y) <= 0 &&
								BobiGame.GetLevelElement(x+1, y+1) <= 0 &&
								BobiGame.GetLevelElement(x+2, y) <= 0 &&
								!(BobiGame.GetLevelElement(x+2, y+1) > 0));

					case ElementDirections.up:
						return (BobiGame.GetLevelElement(x, y-1) <= 0 &&
								BobiGame.GetLevelElement(x-1, y-1) <= 0 &&
								!(BobiGame.GetLevelElement(x+1, y-1) > 0));
							
					case ElementDirections.down:
						return (BobiGame.GetLevelElement(x, y+2) <= 0 &&
								BobiGame.GetLevelElement(x-1, y+2) <= 0 &&
								!(BobiGame.GetLevelElement(x+1, y+2) > 0));
					default:
						return false;
				}} catch { return false; }
			}

			/// <summary>
			/// Sizes the picture in pixels at 8 per cell, so a Plate is four cells wide and a Door
			/// three cells high. It records the type in CurLevel and then positions the picture.
			/// Bobi is never written into the grid; his place lives only in Bobi.x and Bobi.y.
			/// </summary>
			public void PlaceElement()
			{	this.Picture = new PictureBox();
				this.Picture.Image = new Bitmap(this.FileName);
				switch (this.type)
				{	case LevelObjects.Floor:
						this.Picture.Size = new System.Drawing.Size(16, 8); 
						break;
					case LevelObjects.VanishFloorOff:
					case LevelObjects.VanishFloorOn:
						this.Picture.Size = new System.Drawing.Size(16, 8); 
						break;
					case LevelObjects.Gold:
						this.Picture.Size = new System.Drawing.Size(16, 16); 
						break;
					case LevelObjects.Door:
						this.Picture.Size = new System.Drawing.Size(16, 24); 
						break;
					case LevelObjects.Plate:
						this.Picture.Size = new System.Drawing.Size(32, 8); 
						break;
					case LevelObjects.Spin:
						this.Picture.Size = new System.Drawing.Size(16, 8); 
						break;
					case LevelObjects.Bobi:
						this.Picture.Size = new System.Drawing.Size(16, 16); 
						break;
				}
				if (this.type != LevelObjects.Bobi)
				{	CurLevel.SetValue(this.type, this.x, this.y);}
				this.ReplacePicture();
				// A level lists two P cells, the start and end of the plate route. Once GoToX is
				// set, the second P is still written into the grid, but its picture is disposed
				// instead of added, so only one plate is drawn.
				if (!(this.type == LevelObjects.Plate && Plate.GoToX >= 0))
				{	BobiGame.MParent.groupBoxGame.Controls.Add(this.Picture);
					// Lifts Bobi's picture to the top of the z-order at the moment it is added.
					if (this.type == LevelObjects.Bobi)
						BobiGame.MParent.groupBoxGame.Controls[BobiGame.MParent.groupBoxGame.Controls.Count-1].BringToFront();
				}
				else
				{	this.Picture.Image.Dispose();
					this.Picture.Dispose();
				}
			}

			/// <summary>
			/// Maps one level-file character to a type. Unknown characters, '.' included, give
			/// none, and LoadLevel then skips them without making a picture.
			/// </summary>
			public void typeByCode(string code)
			{	switch (code)
				{	case "f":
						this.type = LevelObjects.Floor;
						break;
					case "v":
						this.type = LevelObjects.VanishFloorOn;
						break;
					case "o":
						this.type = LevelObjects.VanishFloorOff;
						break;
					case "g":
						this.type = LevelObjects.Gold;
						break;
					case "d":
						this.type = LevelObjects.Door;
						break;
					case "P":
						this.type = LevelObjects.Plate;
						break;
					case "s":
						this.type = LevelObjects.Spin;
						break;
					case "X":
						this.type = LevelObjects.Bobi;
						break;
					default:
						this.type = LevelObjects.none;
						break;

				}
			}

			/// <summary>
			/// Inverse of typeByCode, except that Bobi and none both save as '.'. So Bobi's cell
			/// reloads as empty, and his position travels in the Bobi.x and Bobi.y lines instead.
			/// </summary>
			public string SaveCode()
			{	switch (this.type)
				{	case LevelObjects.Floor:
						return "f";
					case LevelObjects.VanishFloorOn:
						return "v";
					case LevelObjects.VanishFloorOff:
						return "o";
					case LevelObjects.Gold:
						return "g";
					case LevelObjects.Door:
						return "d";
					case LevelObjects.Plate:
						return "P";
					case LevelObjects.Spin:
						return "s";
					case LevelObjects.Bobi:
						return ".";
					default:
						return ".";
				}
			}

			/// <summary>
			/// Cell to pixels: left = x*8 and top = y*8, so cell (3,5) lands at (24,40).
			/// </summary>
			public void ReplacePicture()
			{	if (this.Picture != null)
				{	this.Picture.Left = x * 8;
					this.Picture.Top = y * 8;
				}
			}
		}

		/// <summary>
		/// Cells outside the array or past LevelWidth/LevelHeight read as Floor, so the level
		/// border acts as a solid wall. The one exception is a probe with x == -1, which reads as
		/// none. Example: (LevelWidth,2) gives Floor, (-1,2) gives none and (-2,2) gives Floor.
		/// </summary>
		public static LevelObjects GetLevelElement(int x, int y)
			{
				if (x < CurLevel.GetLowerBound(0) || y < CurLevel.GetLowerBound(1) ||
					x > CurLevel.GetUpperBound(0) || y > CurLevel.GetUpperBound(1) ||
					x > LevelWidth - 1 || y > LevelHeight - 1)
				{	if (x != -1)
						return LevelObjects.Floor;
					return LevelObjects.none;
				}
				return (LevelObjects)CurLevel.GetValue(x, y);
			}


		/// <summary>
		/// When set, each DoGame tick passes its KeyData to KeyPressed.
		/// </summary>
		public static System.Windows.Forms.KeyEventArgs CurPressedKeys;
		/// <summary>
		/// When non-empty, KeyPressed matches this text instead of the key name, so it must be one
		/// of the lowercase names its switch handles.
		/// </summary>
		public static string             CurPressedPocketPCKeysText		= "";
		#endregion

		#region Prefs
		/***************************************************************************/
		public static int Level						= 1; // from 1 to ...;
		/// <summary>
		/// Level size in cells from the w= and h= lines. It limits which cells GetLevelElement
		/// treats as real and which cells SaveLevel writes.
		/// </summary>
		public static int LevelWidth				= 0;
		public static int LevelHeight				= 0;
		/// <summary>
		/// Gold still on the board; the door only opens at 0.
		/// </summary>
		public static int LeftGolds					= 0;
		/// <summary>
		/// Index in VanishFloors of the next floor to toggle. It is saved and restored along with
		/// the counter.
		/// </summary>
		public static int VanishFloorCurrent		= 0;
		/// <summary>
		/// Tick counter that runs from 0 to VanishFloorDelay-1.
		/// </summary>
		public static int VanishFloorCounter		= 0;
		public static int VanishFloorDelay			= 6;	// arbitary value...
		/// <summary>
		/// Selects which sound PlayEventSound plays.
		/// </summary>
		public enum BobiEvents:sbyte
			{	Gold		= 0,
				NextLevel	= 1,
				PrevLevel	= 2,
				Spin		= 3,
				Step		= 4,
			}
		public static string statusBar_text_store        = "";
		/// <summary>
		/// Folder holding the Graph, Sound and Levels folders. It is built from the running
		/// assembly's location by stripping a build output path, the executable name and a source
		/// segment, and it ends in a directory separator.
		/// </summary>
		public static string RootPath					= Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location.Replace(@"\BobiApp\bin\Debug", "").Replace("BobiPocketPC.exe", "") + @"\").Replace("\\source\\", "\\") + Path.DirectorySeparatorChar;
		/// <summary>
		/// Saves to this path skip the confirmation box in SaveLevel.
		/// </summary>
		public static string LastSaveFile					= RootPath + @"Levels/LastSave.txt";
		public static string DefaultLevelFile				= RootPath + @"Levels/bobi-bk-orig-levels.txt";
		/// <summary>
		/// File read by LoadLevel. It becomes DefaultLevelFile when missing, and a LevelFile= line
		/// in a loaded level replaces it.
		/// </summary>
		public static string LevelFile					= DefaultLevelFile;
		/// <summary>
		/// Always 64 by 64 whatever the level size, indexed [x, y].
		/// </summary>
		public static Array CurLevel					= Array.CreateInstance(typeof(LevelObjects), 64, 64);
		/// <summary>
		/// Vanishing floors kept in file reading order, which is the order they toggle in.
		/// </summary>
		public static ArrayList VanishFloors					= new ArrayList();
		public static ArrayList GoldArray					= new ArrayList();
		public static BobiElement Bobi						= new BobiElement(); // The Man =)
		public static BobiElement Plate					= new BobiElement();
		/// <summary>
		/// Queue of action strings with its head at index 0; DoGame consumes one per tick.
		/// </summary>
		public static ArrayList BobiActions					= new ArrayList();
		#endregion
		/***************************************************************************/

		#region GameProcess
		/***************************************************************************/
		public static void PlayEventSound(BobiEvents e)
		{	string WavFile = RootPath; 
			Helpers.PlaySoundFlags flags = Helpers.PlaySoundFlags.SND_SYNC;
			switch (e)
			{	case BobiEvents.Gold:		WavFile += @"Sound/gold.wav";		break;
				case BobiEvents.Step:		WavFile += @"Sound/step.wav";		flags |= Helpers.PlaySoundFlags.SND_NOSTOP; break;
				case BobiEvents.Spin:		WavFile += @"Sound/spin.wav";		break;
				case BobiEvents.NextLevel:	WavFile += @"Sound/next-level.wav";	break;
				case BobiEvents.PrevLevel:	WavFile += @"Sound/prev-level.wav";	break;
			}
			Helpers.PlaySound(WavFile, IntPtr.Zero, Helpers.PlaySoundFlags.SND_ASYNC | Helpers.PlaySoundFlags.SND_FILENAME | flags);
		}

		/// <summary>
		/// Order matters here. Bobi and Plate are reset, every control in the box is disposed, and
		/// the grid and lists are cleared before the file is read, because PlaceElement writes into
		/// that same grid and box.
		/// </summary>
		public static void LoadLevel()
		{	GameLoaded = false;
			MParent.statusBar.Text = "Поиск уровня " + Level.ToString();
			MParent.Refresh();
			Bobi.InitElement();
			Bobi.type = LevelObjects.Bobi;
			Bobi.direction = ElementDirections.right;
			Plate.InitElement();
			Plate.type = LevelObjects.Plate;
			/* wipe form controls*/
			for (int i = BobiGame.MParent.groupBoxGame.Controls.Count-1; i >= 0; i--)
			{	PictureBox Old = (PictureBox)BobiGame.MParent.groupBoxGame.Controls[i];
				BobiGame.MParent.groupBoxGame.Controls.RemoveAt(i);
				Old.Image.Dispose();
				Old.Dispose();}
			for (int x = CurLevel.GetLowerBound(0); x <= CurLevel.GetUpperBound(0); x++)
				for (int y = CurLevel.GetLowerBound(1); y <= CurLevel.GetUpperBound(1); y++)
					CurLevel.SetValue(LevelObjects.none, x, y);
			while (VanishFloors.Count > 0)			{	VanishFloors.RemoveAt(0);	}
			while (GoldArray.Count > 0)				{	GoldArray.RemoveAt(0);	}
			while (BobiActions.Count > 0)			{	BobiActions.RemoveAt(0);	}
			/* load level data */
			if (Level < 1)
				Level = 1;
			// A missing level file falls back to the default set.
			if (!File.Exists(LevelFile))			{	LevelFile = DefaultLevelFile;}
			using (StreamReader F = File.OpenText(LevelFile))
			{	string s = "";
				int bob_x		= 0;
				int bob_y		= 0;
				int bob_count	= 0;
				// Level to keep after loading. A LevelCurrent= line overrides it, which lets a
				// save file, always stored as level 1, bring back the real level number.
				int bob_LevelCurrent = Level;	// to restore level index...
				LevelWidth = 0;
				LevelHeight = 0;
				LeftGolds = 0;
				VanishFloorCurrent = 0;
				VanishFloorCounter = 0;
				// Looks for 'level=N,begin' in lower case. At end of file, Level resets to 1 and
				// the stream rewinds, so asking for a level past the last one starts over at level
				// 1.
				do {
					s = F.ReadLine();
					if (s == null)
					{	Level = 1; bob_LevelCurrent = Level;
						F.BaseStream.Seek(0, SeekOrigin.Begin);
						s = F.ReadLine();
					}
				}
				while ((s == null) || (s.ToLower() != "level=" + Level.ToString() + ",begin"));
				/* We found our level ! */
				MParent.statusBar.Text = "Загрузка уровня " + Level.ToString();
				MParent.Refresh();
				Application.DoEvents();

				// Reads key lines and l= rows until 'level=N,end'. The w= and h= keys match in any
				// letter case, and the others only exactly. In save files the keys come before the
				// rows, so saved Plate and Bobi values are already set when the rows are placed.
				do {
					s = F.ReadLine();
					if (s.ToLower().StartsWith("w="))
						LevelWidth = Convert.ToInt32(s.Substring(2, s.Length - 2));
					if (s.ToLower().StartsWith("h="))
						LevelHeight = Convert.ToInt32(s.Substring(2, s.Length - 2));				
					// Changes LevelFile for later loads while this reader keeps reading the open
					// file, so after a save loads, the next level comes from the named level set.
					if (s.StartsWith("LevelFile="))
						LevelFile = s.Substring(10, s.Length - 10);				
					if (s.StartsWith("LevelCurrent="))
						bob_LevelCurrent = Convert.ToInt32(s.Substring(13, s.Length - 13));				
					if (s.StartsWith("VanishFloorCurrent="))
						VanishFloorCurrent = Convert.ToInt32(s.Substring(19, s.Length - 19));				
					if (s.StartsWith("VanishFloorCounter="))
						VanishFloorCounter = Convert.ToInt32(s.Substring(19, s.Length - 19));				
					if (s.StartsWith("Bobi.x="))
						Bobi.x = (sbyte)Convert.ToInt32(s.Substring(7, s.Length - 7));				
					if (s.StartsWith("Bobi.y="))
						Bobi.y = (sbyte)Convert.ToInt32(s.Substring(7, s.Length - 7));				
					if (s.StartsWith("Bobi.direction="))
						Bobi.direction = (ElementDirections)Convert.ToInt32(s.Substring(15, s.Length - 15));				
					if (s.StartsWith("Bobi.animation="))
						Bobi.animation = (sbyte)Convert.ToInt32(s.Substring(15, s.Length - 15));				
					if (s.StartsWith("Plate.x="))
						Plate.x = (sbyte)Convert.ToInt32(s.Substring(8, s.Length - 8));				
					if (s.StartsWith("Plate.y="))
						Plate.y = (sbyte)Convert.ToInt32(s.Substring(8, s.Length - 8));				
					if (s.StartsWith("Plate.direction="))
						Plate.direction = (ElementDirections)Convert.ToInt32(s.Substring(16, s.Length - 16));				
					// Each l= row is grid row bob_y, and the character at index i lands in column
					// i-2. For example, 'l=.ff' leaves column 0 empty and puts Floor in columns 1
					// and 2.
					if (s.StartsWith(@"l="))
					{	bob_x = 0;
						for (int i = 2; i < s.Length; i++, bob_x++)
						{	BobiElement Item = new BobiElement();
							Item.x = (sbyte)bob_x;
							Item.y = (sbyte)bob_y;
							Item.typeByCode(s.Substring(i, 1));
							switch (Item.type)
							{	case LevelObjects.Floor:
									Item.PlaceElement();
									break;
								case LevelObjects.VanishFloorOn:
									Item.PlaceElement();
									bob_count++;
									VanishFloors.Add(Item);
									break;
								case LevelObjects.VanishFloorOff:
									Item.PlaceElement();
									// An off floor is placed with its picture hidden.
									Item.Picture.Visible = false;
									bob_count++;
									VanishFloors.Add(Item);
									break;
								case LevelObjects.Gold:
									Item.PlaceElement();
									LeftGolds += 1;
									GoldArray.Add(Item);
									ViewGoldScore();
									break;
								case LevelObjects.Door:
									Item.PlaceElement();
									break;
								case LevelObjects.Plate:
									// The first P is the start of the plate route. If no saved
									// Plate.y came earlier (it is still 0), the plate starts here,
									// and this picture becomes Plate's picture.
									if (Plate.GoFromX < 0)
									{	if (Plate.y == 0)
										{	Plate.x = (sbyte)bob_x;
											Plate.y = (sbyte)bob_y;
										}
										Plate.GoFromX = (sbyte)bob_x;
										Plate.GoFromY = (sbyte)bob_y;
										Item.PlaceElement();
										Plate.Picture = Item.Picture;
									}
									else
									{	Plate.GoToX = (sbyte)bob_x;
										Plate.GoToY = (sbyte)bob_y;
										if (Plate.direction == ElementDirections.none)
										{	if (Plate.GoToX != Plate.GoFromX)
											{	Plate.direction = ElementDirections.right;}
											else
											{	Plate.direction = ElementDirections.down;}
										}
										Item.PlaceElement();
									}
									break;
								case LevelObjects.Spin:
									Item.PlaceElement();
									break;
								// Only Bobi's position and picture are taken from this cell; the
								// Item itself is dropped.
								case LevelObjects.Bobi:
									Bobi.x = (sbyte)bob_x;
									Bobi.y = (sbyte)bob_y;
									Item.PlaceElement();
									Bobi.Picture = Item.Picture;
									break;
							}
						}
						bob_y++;
						MParent.Refresh();
					}
				}
				while ((s == null) || (s.ToLower() != "level=" + Level.ToString() + ",end"));
				Level = bob_LevelCurrent;
				// Save files write Bobi as '.', so no X was found, and his picture is made here at
				// the saved Bobi.x and Bobi.y.
				if (Bobi.Picture == null)
					Bobi.PlaceElement();
			}
			LocateGameBox();
			MParent.statusBar.Text = "Уровень: " + Level.ToString();
			GameLoaded = true;
			IsDoGame = false;
		}

		/// <summary>
		/// Writes one level numbered 1, with the real level number in LevelCurrent and the state
		/// keys first. It then writes one l= row per grid row within LevelWidth by LevelHeight,
		/// using a scratch element to turn each cell into its code. Collected gold was set to none,
		/// so it saves as '.', and both plate route ends save as P.
		/// </summary>
		public static void SaveLevel(string SaveAs)
		{	BobiElement Item = new BobiElement();
			if (!File.Exists(SaveAs))
			{	Stream b = File.Create(SaveAs);
				b.Dispose();
			}
			using (StreamWriter F = new StreamWriter(SaveAs))
			{	string s = "";
				F.WriteLine(@"level=1,begin");
				F.WriteLine(@"w=" + LevelWidth.ToString());
				F.WriteLine(@"h=" + LevelHeight.ToString());
				F.WriteLine(@"LevelFile=" + LevelFile);
				F.WriteLine(@"LevelCurrent=" + Level.ToString());
				F.WriteLine(@"VanishFloorCurrent=" + VanishFloorCurrent.ToString());
				F.WriteLine(@"VanishFloorCounter=" + VanishFloorCounter.ToString());
				F.WriteLine(@"Bobi.x=" + Bobi.x.ToString());
				F.WriteLine(@"Bobi.y=" + Bobi.y.ToString());
				F.WriteLine(@"Bobi.direction=" + ((sbyte)Bobi.direction).ToString());
				F.WriteLine(@"Bobi.animation=" + Bobi.animation.ToString());
				F.WriteLine(@"Plate.x=" + Plate.x.ToString());
				F.WriteLine(@"Plate.y=" + Plate.y.ToString());
				F.WriteLine(@"Plate.direction=" + ((sbyte)Plate.direction).ToString());
				for (int y = 0; y < LevelHeight; y++)
				{	s = "";
					for (int x = 0; x < LevelWidth; x++)
					{	Item.x = (sbyte)x;
						Item.y = (sbyte)y;
						Item.type = GetLevelElement(x,y);
						s += Item.SaveCode();
					}
					F.WriteLine(@"l=" + s);
				}
				F.WriteLine(@"level=1,end");
			}
			// Only saves to a path other than LastSaveFile show a confirmation.
			if (SaveAs != BobiGame.LastSaveFile)
				MessageBox.Show("Игра сохранена в файл " + SaveAs, "Сохранение игры");
		}

		public static void DoGame()
		{	IsDoGame = true;
			if (CurPressedKeys != null)
				KeyPressed(CurPressedKeys.KeyData);
			// A floor toggles only on ticks where the counter wraps to 0. With delay 6 and three
			// vanishing floors, one floor toggles every 6th tick, so each floor toggles every 18th
			// tick.
			VanishFloorCounter += 1;
			if (VanishFloorCounter >= VanishFloorDelay)
				VanishFloorCounter = 0;
			if ((VanishFloors.Count > 0) && (VanishFloorCounter == 0))
			{	BobiElement VB = (BobiElement)VanishFloors[VanishFloorCurrent];
				if (GetLevelElement(VB.x, VB.y) == LevelObjects.VanishFloorOn)
				{	CurLevel.SetValue(LevelObjects.VanishFloorOff, VB.x, VB.y);
					VB.Picture.Visible = false;
				}
				else
				{	CurLevel.SetValue(LevelObjects.VanishFloorOn, VB.x, VB.y);
					VB.Picture.Visible = true;
				}
				VanishFloorCurrent += 1;
				if (VanishFloorCurrent > VanishFloors.Count-1)
					VanishFloorCurrent = 0;
			}
			string NextAction = "";
			if (BobiActions.Count > 0)
			{	NextAction = BobiActions[0].ToString();
				BobiActions.RemoveAt(0);
				Bobi.animation = (sbyte)(1-Bobi.animation);
				switch (NextAction )
				{	case "left":
						if (Bobi.CheckGo(ElementDirections.left))
						{	Bobi.x -= 1;
							PlayEventSound(BobiEvents.Step);}
						break;
					case "right":
						if (Bobi.CheckGo(ElementDirections.right))
						{	Bobi.x += 1;
							PlayEventSound(BobiEvents.Step);}
						break;
					case "up":
						if (Bobi.CheckGo(ElementDirections.up))
						{	Bobi.y -= 1;}
						break;
					case "down":
						if (Bobi.CheckGo(ElementDirections.down))
						{	Bobi.y += 1;}
						// A Spin in row y+1 at columns x-1 to x+1 kills Bobi. Ten 'die' entries
						// hold him for ten ticks, then 'restart' reloads the level. While the
						// queue is non-empty, KeyPressed adds nothing and no fall step is queued.
						if ((GetLevelElement(Bobi.x, Bobi.y+1) == LevelObjects.Spin) ||
							(GetLevelElement(Bobi.x-1, Bobi.y+1) == LevelObjects.Spin) ||
							(GetLevelElement(Bobi.x+1, Bobi.y+1) == LevelObjects.Spin))
						{	BobiActions.Add("die");
							BobiActions.Add("die");
							BobiActions.Add("die");
							BobiActions.Add("die");
							BobiActions.Add("die");
							BobiActions.Add("die");
							BobiActions.Add("die");
							BobiActions.Add("die");
							BobiActions.Add("die");
							BobiActions.Add("die");
							BobiActions.Add("restart");
							PlayEventSound(BobiEvents.Spin);
						}
						break;
					case "turnleft":
						Bobi.direction = ElementDirections.left;
						break;
					case "turnright":
						Bobi.direction = ElementDirections.right;
						break;
					case "restart":
						LoadLevel();
						break;
				}
				// The new bitmap is assigned before the old one is disposed.
				Image OldImage = Bobi.Picture.Image;
				Bobi.Picture.Image = new Bitmap(Bobi.FileName);
				OldImage.Dispose();
				Bobi.ReplacePicture();
			}

			// Only Bobi's own cell x,y is checked for gold. The matching GoldArray entry's
			// InitElement then disposes its picture.
			if (GetLevelElement(Bobi.x, Bobi.y) == LevelObjects.Gold)
			{	LeftGolds -= 1;
				CurLevel.SetValue(LevelObjects.none, Bobi.x, Bobi.y);
				PlayEventSound(BobiEvents.Gold);
				for (int i = GoldArray.Count-1; i >= 0; i--)
				{	if ((((BobiElement)GoldArray[i]).x == Bobi.x) && (((BobiElement)GoldArray[i]).y == Bobi.y))
					{	((BobiElement)GoldArray[i]).InitElement();
						GoldArray.RemoveAt(i);
						break;
					}
				}
				ViewGoldScore();
			}
			
			// The door must be directly above Bobi's cell and every gold piece collected.
			if ((GetLevelElement(Bobi.x, Bobi.y-1) == LevelObjects.Door) && (LeftGolds == 0))
			{	Level += 1;
				PlayEventSound(BobiEvents.NextLevel);
				LevelAnimate(ElementDirections.up);
				LoadLevel();
			}

			// Row LevelHeight-2 counts as falling out of the level. Bobi goes back one level,
			// never below 1.
			if (Bobi.y == LevelHeight-2)
			{	if (Level > 1) Level -= 1;
				PlayEventSound(BobiEvents.PrevLevel);
				LevelAnimate(ElementDirections.down);
				LoadLevel();

			}

			// Bobi rides the plate when his row is two above the plate's and his x is between
			// Plate.x-1 and Plate.x+3. For example, a plate at (10,20) carries Bobi at y 18 with x
			// from 9 to 13. A queued 'up' next means he is jumping off, so he is not carried.
			bool ChPlate = ((Bobi.y == Plate.y-2) && (Bobi.x >= Plate.x-1) && (Bobi.x < Plate.x+4));
			if (ChPlate && (BobiActions.Count > 0))
				ChPlate = (BobiActions[0].ToString() != "up");
			// The plate moves one cell per tick, turning around on reaching GoToX/GoToY going
			// right or down and GoFromX/GoFromY going left or up. A rider moves with it only where
			// CheckGo allows. The plate's grid cells never change; only its picture moves.
			switch (Plate.direction)
			{	case ElementDirections.right:
					Plate.x += 1;
					if (Plate.x >= Plate.GoToX) {Plate.direction = ElementDirections.left;}
					if (ChPlate && Bobi.CheckGo(ElementDirections.right))
						Bobi.x += 1;
					break;
				case ElementDirections.left:
					Plate.x -= 1;
					if (Plate.x <= Plate.GoFromX) {Plate.direction = ElementDirections.right;}
					if (ChPlate && Bobi.CheckGo(ElementDirections.left))
						Bobi.x -= 1;
					break;
				case ElementDirections.up:
					Plate.y -= 1;
					if (Plate.y <= Plate.GoFromY) {Plate.direction = ElementDirections.down;}
					if (ChPlate && Bobi.CheckGo(ElementDirections.up))
						Bobi.y -= 1;
					break;
				case ElementDirections.down:
					Plate.y += 1;
					if (Plate.y >= Plate.GoToY) {Plate.direction = ElementDirections.up;}
					if (ChPlate && Bobi.CheckGo(ElementDirections.down))
						Bobi.y += 1;
					break;
			}
			Plate.ReplacePicture();

			// Checked again after the plate moved, for the gravity step below.
			ChPlate = ((Bobi.y == Plate.y-2) && (Bobi.x >= Plate.x-1) && (Bobi.x < Plate.x+4));
			if (ChPlate && (BobiActions.Count > 0))
				ChPlate = (BobiActions[0].ToString() != "up");
			// With nothing queued, a Bobi who can move down and is not on the plate gets one
			// 'down' queued, so falling goes one cell per tick.
			if (BobiActions.Count == 0)
			{	if (Bobi.CheckGo(ElementDirections.down) && !ChPlate)
					BobiActions.Add("down");
			}
			Bobi.ReplacePicture();
			IsDoGame = false;
		}

		/// <summary>
		/// Queues actions only when the queue is empty, so a sequence runs to its end before
		/// another key counts. The name comes from the lowercase Keys text, so a key with
		/// modifiers, such as 'right, shift', matches nothing.
		/// </summary>
		public static void KeyPressed(Keys keyData)
		{	if (BobiActions.Count == 0)
			{	System.Diagnostics.Debug.WriteLine(keyData.ToString());
				string key = CurPressedPocketPCKeysText == "" ? (keyData.ToString()).ToLower() : CurPressedPocketPCKeysText;
				switch (key)
				{	case "right":
						if (Bobi.direction < ElementDirections.none) {
							BobiActions.Add("turnright");
							break;
						}
						BobiActions.Add("right");
						break;
					case "left":
						if (Bobi.direction > ElementDirections.none) {
							BobiActions.Add("turnleft");
							break;
						}
						BobiActions.Add("left");
						break;
					case "up":
						// Jump: three rises, then two steps in the facing direction.
						BobiActions.Add("up");
						BobiActions.Add("up");
						BobiActions.Add("up");
						BobiActions.Add(Bobi.direction > ElementDirections.none ? "right" : "left");
						BobiActions.Add(Bobi.direction > ElementDirections.none ? "right" : "left");
						break;
					case "down":
						// Short hop: one rise, then two steps forward.
						BobiActions.Add("up");
						BobiActions.Add(Bobi.direction > ElementDirections.none ? "right" : "left");
						BobiActions.Add(Bobi.direction > ElementDirections.none ? "right" : "left");
						break;
					case "space":
						BobiActions.Add("stay");
						break;
				}
			}
		}

		/// <summary>
		/// Shows the gold left, or a separate message once it reaches 0.
		/// </summary>
		public static void ViewGoldScore()
		{	MParent.statusBar.Text = "Золото: " + LeftGolds.ToString();
			if (LeftGolds == 0)
				MParent.statusBar.Text = "Все золото собрано, войди в дверь.";
		}

		public static void LevelAnimate(ElementDirections ldir)
		{
			MParent.groupBoxGame.Refresh();
		}

		public static void LocateGameBox()
		{
			// Sizes the box to the level at 8 pixels per cell and centres it horizontally. For
			// example, a 30-cell-wide level is 240 pixels wide and sits at left 0 in a 240-pixel
			// client area.
			MParent.groupBoxGame.Width = LevelWidth * 8;
			MParent.groupBoxGame.Height = LevelHeight * 8;
			MParent.groupBoxGame.Top = 0;
			MParent.groupBoxGame.Left = (MParent.ClientSize.Width - MParent.groupBoxGame.Width) / 2;
		}
		#endregion

		#region Config
		/// <summary>
		/// The level file being played is kept under the current user's key; without one LevelFile
		/// stays as it is.
		/// </summary>
		public static void LoadConfig()
		{	RegistryKey Key = Registry.CurrentUser.OpenSubKey(@"Software\BobiPocketPC");
			if (Key != null)
			{	LevelFile = (string)Key.GetValue("LevelFile", LevelFile);
				Key.Close();
			}
		}
		/// <summary>
		/// Creates the key if absent and stores LevelFile for LoadConfig to read back.
		/// </summary>
		public static void SaveConfig()
		{	RegistryKey Key = Registry.CurrentUser.CreateSubKey(@"Software\BobiPocketPC");
			Key.SetValue("LevelFile", LevelFile);
			Key.Close();
		}
		#endregion

	}

}
