/*
 * Wraps the static BobiGame state in a Pocket PC form. The constructor registers the form with
 * BobiGame, loads the config, offers to resume from the last save file and then loads a level. A
 * 110 ms timer calls BobiGame.DoGame on each tick, but only when no DoGame call is already running
 * and a game is loaded. Key events publish the held arrow as a direction word, and menu items
 * start, load, save, pause or exit. Pause lives in BobiGame.IsPaused and is kept in step with the
 * timer and the menu caption by two helpers, while losing focus stops only the timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace BobiPocketPC
{
	public class MainPage : System.Windows.Forms.Form
	{
		/// <summary>
		/// These three are public, unlike the other controls, so they can be reached through the
		/// form reference handed to BobiGame.MParent.
		/// </summary>
		public System.Windows.Forms.Panel groupBoxGame;
		public System.Windows.Forms.StatusBar statusBar;
		public System.Windows.Forms.Timer GameTimer;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.PictureBox pictureBoxVeldevex;
		private System.Windows.Forms.MenuItem menuItemGame;
		private System.Windows.Forms.MenuItem menuItemNewGame;
		private System.Windows.Forms.MenuItem menuItemLoadGame;
		private System.Windows.Forms.MenuItem menuItemSaveGame;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemHelp;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItemPauseResume;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItemAbout;

		public MainPage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			pictureBoxVeldevex.Image = new System.Drawing.Bitmap ( BobiGame.RootPath + @"Graph/veldevex.bmp" );
			// Set before any BobiGame call below, so the game state has its host form from the
			// start.
			BobiGame.MParent = this;
			BobiGame.LoadConfig ();
			Show ();
			// Showing the form does not resize it here as it does on the device, so the picture is
			// laid out once by hand.
			MainPage_Resize ( this, EventArgs.Empty );
			// When no last save exists, LevelFile keeps whatever value it already had, possibly
			// from LoadConfig.
			if( System.IO.File.Exists ( BobiGame.LastSaveFile ) )
			{
				if ( MessageBox.Show(@"Загрузить последнюю игру ?", "Восстановление игры", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes ) 
				{
					BobiGame.LevelFile = BobiGame.LastSaveFile;
				}
				else
				{
					BobiGame.LevelFile = BobiGame.DefaultLevelFile;
				}
			}

			Application.DoEvents (); //после полной инициализации проходимся по очереди FIFO Windows

			BobiGame.LoadLevel ();

		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainPage));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemGame = new System.Windows.Forms.MenuItem();
			this.menuItemNewGame = new System.Windows.Forms.MenuItem();
			this.menuItemLoadGame = new System.Windows.Forms.MenuItem();
			this.menuItemSaveGame = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItemPauseResume = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItemHelp = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.GameTimer = new System.Windows.Forms.Timer();
			this.groupBoxGame = new System.Windows.Forms.Panel();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.pictureBoxVeldevex = new System.Windows.Forms.PictureBox();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItemGame);
			this.mainMenu.MenuItems.Add(this.menuItemHelp);
			// 
			// menuItemGame
			// 
			this.menuItemGame.MenuItems.Add(this.menuItemNewGame);
			this.menuItemGame.MenuItems.Add(this.menuItemLoadGame);
			this.menuItemGame.MenuItems.Add(this.menuItemSaveGame);
			this.menuItemGame.MenuItems.Add(this.menuItem6);
			this.menuItemGame.MenuItems.Add(this.menuItemPauseResume);
			this.menuItemGame.MenuItems.Add(this.menuItem5);
			this.menuItemGame.MenuItems.Add(this.menuItemExit);
			this.menuItemGame.Text = "Игра";
			// 
			// menuItemNewGame
			// 
			this.menuItemNewGame.Text = "Начать новую";
			this.menuItemNewGame.Click += new System.EventHandler(this.menuItemNewGame_Click);
			// 
			// menuItemLoadGame
			// 
			this.menuItemLoadGame.Text = "Загрузить игру...";
			this.menuItemLoadGame.Click += new System.EventHandler(this.menuItemLoadGame_Click);
			// 
			// menuItemSaveGame
			// 
			this.menuItemSaveGame.Text = "Сохранить игру...";
			this.menuItemSaveGame.Click += new System.EventHandler(this.menuItemSaveGame_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Text = "-";
			// 
			// menuItemPauseResume
			// 
			this.menuItemPauseResume.Text = "Пауза";
			this.menuItemPauseResume.Click += new System.EventHandler(this.menuItemPauseResume_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "-";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Text = "Выход";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// menuItemHelp
			// 
			this.menuItemHelp.MenuItems.Add(this.menuItemAbout);
			this.menuItemHelp.Text = "Помощь";
			// 
			// menuItemAbout
			// 
			this.menuItemAbout.Text = "О программе";
			this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
			// 
			// GameTimer
			// 
			this.GameTimer.Enabled = true;
			this.GameTimer.Interval = 110;
			this.GameTimer.Tick += new System.EventHandler(this.GameTimer_Tick);
			// 
			// groupBoxGame
			// 
			this.groupBoxGame.BackColor = System.Drawing.SystemColors.ControlText;
			this.groupBoxGame.Size = new System.Drawing.Size(240, 248);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 246);
			this.statusBar.Size = new System.Drawing.Size(240, 24);
			this.statusBar.Text = "Игра";
			// 
			// pictureBoxVeldevex
			// 
			this.pictureBoxVeldevex.Location = new System.Drawing.Point(136, 216);
			this.pictureBoxVeldevex.Size = new System.Drawing.Size(75, 12);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "";
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "";
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "";
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "";
			// 
			// MainPage
			// 
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.pictureBoxVeldevex);
			this.Controls.Add(this.groupBoxGame);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Text = "BobiPocketPC";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainPage_KeyDown);
			this.Resize += new System.EventHandler(this.MainPage_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainPage_Closing);
			this.GotFocus += new System.EventHandler(this.MainPage_GotFocus);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainPage_KeyUp);
			this.LostFocus += new System.EventHandler(this.MainPage_LostFocus);

		}
		#endregion

		/// <summary>
		/// Point d'entrée principal de l'application.
		/// </summary>
		static void Main() 
		{
			// By the time the message loop starts, the constructor has already shown the form and
			// loaded a level.
			Application.Run ( new MainPage ());
		}

		private void GameTimer_Tick(object sender, System.EventArgs e)
		{
			// A tick is skipped while IsDoGame is still true or before GameLoaded is set, so slow
			// frames never stack up.
			if ( BobiGame.IsDoGame == false && BobiGame.GameLoaded == true ) //не входим в рекурсию
			{
				BobiGame.DoGame ();
			}
		}

		private void MainPage_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			BobiGame.CurPressedKeys = e; //неиспользуется реально, только удержание кнопки запоминаем

			// KeyData includes modifier keys, so Shift+Left or any non-arrow key matches no case
			// and leaves the previous direction in place.
			switch ( e.KeyData ) //мгновенные действия по нажатию
			{
				case Keys.Left  : BobiGame.CurPressedPocketPCKeysText = "left" ; break;
				case Keys.Right : BobiGame.CurPressedPocketPCKeysText = "right"; break;
				case Keys.Down  : BobiGame.CurPressedPocketPCKeysText = "down" ; break;
				case Keys.Up    : BobiGame.CurPressedPocketPCKeysText = "up"   ; break;
			}		
		}

		/// <summary>
		/// Releasing any key clears the direction, even if another arrow is still held down.
		/// </summary>
		private void MainPage_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			BobiGame.CurPressedKeys = null;
			BobiGame.CurPressedPocketPCKeysText = "";
		}

		private void MainPage_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//автосохранение конфигурации
			BobiGame.SaveConfig ();
		}
		
		private void menuItemNewGame_Click(object sender, System.EventArgs e)
		{
			// LevelFile is left unchanged, so this restarts the current file from its first level;
			// PausedToResume also restarts a paused timer.
			BobiGame.Level = 1; //сброс уровня тоже
			BobiGame.LoadLevel ();
			PausedToResume ();
		}

		private void menuItemLoadGame_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.Filter = "Bobi PC level files|*.txt" ;
			openFileDialog1.InitialDirectory = BobiGame.RootPath + @"Levels/"  ;
			if(openFileDialog1.ShowDialog() == DialogResult.OK )
				if( openFileDialog1.FileName != "")
				{
					BobiGame.LevelFile = openFileDialog1.FileName;
					// A newly picked file always starts from level 1 rather than the level reached
					// in the old file.
					BobiGame.Level = 1; //с самого начала уровня
					BobiGame.LoadLevel ();
					PausedToResume ();
				}
			
			
		}

		private void menuItemSaveGame_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog SaveFileDialog1 = new SaveFileDialog();
			SaveFileDialog1.Filter = "Bobi PC level files|*.txt" ;
			SaveFileDialog1.InitialDirectory = BobiGame.RootPath + @"Levels/"  ;
			// Suggests a name built from today's date and the current level, for level 3 that is
			// MySave-<yyyyMMdd>-Level-3.txt.
			SaveFileDialog1.FileName = "MySave-" + System.DateTime.Now.ToString("yyyyMMdd") + "-Level-" + BobiGame.Level + ".txt";
			if(SaveFileDialog1.ShowDialog() == DialogResult.OK )
				if( SaveFileDialog1.FileName != "")
				{
					BobiGame.SaveLevel ( SaveFileDialog1.FileName );
				}
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			//автосохранение игры
			BobiGame.SaveLevel ( BobiGame.LastSaveFile );
			// Closing then fires MainPage_Closing, so the config is saved after the game state.
			this.Close ();
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			// A paused game already has its timer off, and the flag check keeps it off after the
			// message box closes.
			if ( BobiGame.IsPaused == false ) GameTimer.Enabled = false;
			MessageBox.Show("Программа создана для игрового портала www.games-portal.example и распространяется вместе с исходным кодом на C#. Если у вас есть дети, предложите им изменить звуки, графику, а может и саму игру. Наиболее активные участники регулярно поощряются призами.\nЛюбые доработки для участия в конкурсе присылайте на games@games-portal.example", "О программе");
			if ( BobiGame.IsPaused == false ) GameTimer.Enabled = true;
		}

		private void MainPage_Resize(object sender, System.EventArgs e)
		{
			// Example: with a 240x270 client area, a 75x12 picture and a 24-high status bar, the
			// picture lands at Left 165 and Top 234.
			BobiGame.LocateGameBox ();

			//локализуем домашнего зверя
			pictureBoxVeldevex.Left = ClientSize.Width - pictureBoxVeldevex.Width;
			pictureBoxVeldevex.Top = ClientSize.Height - pictureBoxVeldevex.Height - statusBar.Height;
		}

		private void menuItemPauseResume_Click(object sender, System.EventArgs e)
		{
			// The status text is stored on pause and restored on resume, so the last game message
			// survives the pause notice.
			if ( BobiGame.IsPaused == true ) 
			{
				PausedToResume ();
				statusBar.Text = BobiGame.statusBar_text_store;
			}
			else
			{
				ResumeToPaused ();
				BobiGame.statusBar_text_store = statusBar.Text;
				statusBar.Text = "Игра приостановлена";
			}
		}

		/// <summary>
		/// These helpers keep IsPaused, the menu caption and the timer in step, so none of the
		/// three should be changed on its own.
		/// </summary>
		private void PausedToResume ()
		{
			BobiGame.IsPaused = false;
			menuItemPauseResume.Text="Пауза";
			GameTimer.Enabled = true;
		}

		private void ResumeToPaused ()
		{
			BobiGame.IsPaused = true;
			menuItemPauseResume.Text="Продолжить";
			GameTimer.Enabled = false;
		}

		private void MainPage_LostFocus(object sender, System.EventArgs e)
		{
			// IsPaused is not touched here, which lets GotFocus decide whether the timer should
			// restart.
			GameTimer.Enabled = false;
		}

		private void MainPage_GotFocus(object sender, System.EventArgs e)
		{
			if ( BobiGame.IsPaused == false ) GameTimer.Enabled = true;
		}
	}
}
