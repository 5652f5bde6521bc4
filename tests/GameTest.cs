using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace BobiPocketPC.Tests
{
	/// <summary>
	/// Drives the program as a player would: the window as Main makes it, held keys, timer ticks,
	/// menu clicks, and answers to the modal boxes it opens. Every window started is closed after
	/// the test.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		private readonly List<MainPage> pages = new List<MainPage>();
		private readonly List<Timer> timers = new List<Timer>();

		/// <summary>
		/// Each test begins with the default level file as the stored configuration.
		/// </summary>
		protected GameTest()
		{
			BobiGame.LevelFile = BobiGame.DefaultLevelFile;
			BobiGame.SaveConfig();
		}

		/// <summary>
		/// A new run starts from the statics a new process has. With no answer there is no
		/// autosave, so no question is asked.
		/// </summary>
		protected MainPage Start(Action<Form> answer = null)
		{
			BobiGame.Level = 1;
			BobiGame.IsPaused = false;
			BobiGame.LevelFile = BobiGame.DefaultLevelFile;
			BobiGame.Bobi = new BobiGame.BobiElement();
			BobiGame.Plate = new BobiGame.BobiElement();
			if (answer == null)
				File.Delete(BobiGame.LastSaveFile);
			else
				Answer(answer);
			MainPage page = new MainPage();
			pages.Add(page);
			return page;
		}

		protected static BobiGame.BobiElement Bobi { get { return BobiGame.Bobi; } }

		protected static void LoadLevel(int level)
		{
			BobiGame.Level = level;
			BobiGame.LoadLevel();
		}

		protected static void Hold(MainPage page, Keys key, int ticks)
		{
			Call(page, "MainPage_KeyDown", page, new KeyEventArgs(key));
			Tick(ticks);
			Call(page, "MainPage_KeyUp", page, new KeyEventArgs(key));
		}

		protected static void Tick(int ticks)
		{
			for (int i = 0; i < ticks; i++)
				BobiGame.DoGame();
		}

		protected static void Call(MainPage page, string method, params object[] args)
		{
			typeof(MainPage).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, args);
		}

		protected static void Click(MainPage page, string menuItem)
		{
			((MenuItem)typeof(MainPage).GetField(menuItem, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).PerformClick();
		}

		/// <summary>
		/// Each answer is given to the next modal box that opens, in order; the box is closed
		/// after its answer if the answer left it open.
		/// </summary>
		protected void Answer(params Action<Form>[] answers)
		{
			Queue<Action<Form>> left = new Queue<Action<Form>>(answers);
			Form last = null;
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form box in Application.OpenForms)
					if (!(box is MainPage) && box != last && box.Visible)
					{
						last = box;
						if (left.Count == 1)
							timer.Enabled = false;
						try { left.Dequeue()(box); }
						finally { if (box.Visible) box.Close(); }
						break;
					}
			};
			timer.Enabled = true;
			timers.Add(timer);
		}

		/// <summary>
		/// Types a path into a file dialog's name box and presses its Open or Save button.
		/// </summary>
		protected static void PickFile(Form box, string path)
		{
			FileNameBox(box).Text = path;
			box.AcceptButton.PerformClick();
		}

		protected static ComboBox FileNameBox(Form box)
		{
			foreach (Control control in box.Controls)
				if (control.GetType() == typeof(ComboBox) && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown)
					return (ComboBox)control;
			return null;
		}

		public void Dispose()
		{
			foreach (Timer timer in timers)
				timer.Enabled = false;
			foreach (MainPage page in pages)
			{
				page.GameTimer.Enabled = false;
				if (!page.IsDisposed)
					page.Close();
			}
			File.Delete(BobiGame.LastSaveFile);
		}
	}
}
