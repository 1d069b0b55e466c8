/*
 * Lets the user pick an Access database, presets the notice id when the DB.GetNonGEO query returns
 * exactly one row, and builds a .docx summary report. A cover template chosen by database version
 * is written to a temp file named after the notice id and satellite name. ValidateNotice then
 * fills that file on a worker task while the UI thread pumps the dispatcher, so the progress
 * window keeps redrawing. Any error from the task is shown after the progress window closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EPFDPrepare.Properties;
using EPFDPrepare.Services;
using MaskUtils;

namespace EPFDPrepare
{
	public class ViewModelSummary : ViewModelBase
	{

		public ViewModelSummary(string Label) : base()
		{
			uiSynchronizationContext = SynchronizationContext.Current;
			ControlsEnabled = true;

			_label = Label;
            CreateSummaryCommand = new RelayCommand(CreateSummary);
			ChangeDBCommand = new RelayCommand(ChangeSourceDB);


		}

		public ICommand ChangeDBCommand { get; set; }
		private void ChangeSourceDB(object parameter)
		{
			FileDialogViewModel fileDialogViewModel = new FileDialogViewModel
			{
				Extension = ".MDB",
				Filter = "MS Access Files (*.mdb)|*.mdb",
				FileName = "*.mdb",
				Title = "Choose source database",
				Multiselect = false,
			};
			fileDialogViewModel.OpenCommand.Execute(null);

			if (fileDialogViewModel.FileName == null) return;
			SourceDB = fileDialogViewModel.FileName;
			TryAutoPopulateNoticeId();
		}

		/// <summary>
		/// NoticeID is set only when exactly one row comes back. Any other result or exception
		/// leaves it unchanged without a message.
		/// </summary>
		private void TryAutoPopulateNoticeId()
		{
			try
			{
				bool success;
				IEnumerable<DataRow> rows = DB.QueryFile_IENumerableWrapper(DB.GetNonGEO, SourceDB, out success);
				if (success && rows != null && rows.Count() == 1)
				{
					NoticeID = rows.First().Field<int>("ntc_id");
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// For notice 123 and sat_name " ABC/1 ", the name is trimmed and '/' is an invalid
		/// file-name character, giving "EPFD Summary 123 ABC_1.docx" in the temp folder. An
		/// existing file is deleted; if the delete fails, a GUID suffix gives a fresh name. Any
		/// other failure falls back to Epfd.GetTempFileName("docx").
		/// </summary>
		private string BuildReportFileName(int ntc_id)
		{
			try
			{
				string satName = null;
				bool success;
				IEnumerable<DataRow> rows = DB.QueryFile_IENumerableWrapper(DB.GetNotice, SourceDB, out success, ntc_id);
				if (success && rows != null && rows.Any())
				{
					DataRow row = rows.First();
					if (!row.IsNull("sat_name"))
					{
						satName = row.Field<string>("sat_name")?.Trim();
					}
				}

				string baseName = string.IsNullOrWhiteSpace(satName)
					? $"EPFD Summary {ntc_id}"
					: $"EPFD Summary {ntc_id} {satName}";
				foreach (char invalid in Path.GetInvalidFileNameChars())
				{
					baseName = baseName.Replace(invalid, '_');
				}

				string fileName = Path.Combine(Path.GetTempPath(), baseName + ".docx");
				if (File.Exists(fileName))
				{
					try
					{
						File.Delete(fileName);
					}
					catch
					{
						fileName = Path.Combine(Path.GetTempPath(), $"{baseName} {Guid.NewGuid():N}.docx");
					}
				}
				return fileName;
			}
			catch
			{
				return Epfd.GetTempFileName("docx");
			}
		}

		public ICommand CreateSummaryCommand { get; set; }
		private void CreateSummary(object parameter)
		{
			if (string.IsNullOrEmpty(SourceDB))
			{
				MessageBox.Show("Choose a source database first.", "No database", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			// Version 10 or later selects CoverTemplateV10, and the same flag is passed on to
			// Validate.
			bool isV10 = DB.GetVersionDB(SourceDB) >= 10m;
			_reportFile = BuildReportFileName(NoticeID);
			// The cover template must exist in the file before Validate, which receives this path,
			// runs.
			File.WriteAllBytes(_reportFile, isV10 ? Resources.CoverTemplateV10 : Resources.CoverTemplate);

			ProgressWaitWindow progressWaitWindow = new ProgressWaitWindow(new WaitViewModel { Status = "Creating summary, please wait..." })
			{
				// The owner is the currently active window, or null if none is active.
				Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
			};
			progressWaitWindow.Show();
			Exception error = null;

			ValidateNotice validateNotice = new ValidateNotice();
			// The worker reads NoticeID, SourceDB and _reportFile as they are. Any exception is
			// stored in the captured local and read only after the task has completed.
			var task = Task.Factory.StartNew(() =>
			{
				try
				{
                    validateNotice.Validate(NoticeID, false, true, SourceDB, _reportFile, isV10);
				}
				catch (Exception e)
				{
					error = e;
				}
			});

			// Each empty Invoke at Background priority returns only after pending higher-priority
			// dispatcher work, such as rendering and input, has run. This keeps the UI alive while
			// the method blocks until the task finishes.
			while (!task.IsCompleted)
			{
				// Force processing of invoke requests by dispatcher,
				// so that the progressWaitWindow updates itself.
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
			}

			progressWaitWindow.Close();
			if (error != null)
			{
				MessageBox.Show($"Error creating the summary:\n{error.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Writes the same _label field that the constructor argument sets.
		/// </summary>
		public void Update(string Label)
		{
			ProgressStatus = Label;
		}

		private string _label;
		private string _source_db;
		private string _reportFile;
		private int _ntc_id;

		public string SourceDB
		{
			get { return _source_db; }
			set
			{
				// Setting an equal value raises no notification.
				if (_source_db == value) return;
				_source_db = value;
				OnPropertyChanged(nameof(SourceDB));
			}
		}
		public int NoticeID
		{
			get { return _ntc_id; }
			set
			{
				if (_ntc_id == value) return;
				_ntc_id = value;
				OnPropertyChanged(nameof(NoticeID));
			}
		}

		public string ProgressStatus
		{
			get { return _label; }
			set
			{
				if (_label == value) return;
				_label = value;
				OnPropertyChanged(nameof(ProgressStatus));
			}
		}

	}





}
