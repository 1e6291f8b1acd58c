using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using Ralvirix.Models;
using at2.DotNet;
using at2.DotNetExtensions.Windows;
using Ralvirix.EasyModel.Localization;
using Ralvirix.Environment.Models;
using System.ComponentModel;

namespace Ralvirix.EasyModel.Models
{
	/// <summary>
	/// DataContract class Order
	/// </summary>
	[DataContract]
	public class OrderMinimum : OrderBase
	{
		#region Properties
		
		/// <summary>
		/// All scan files used
		/// </summary>
		[DataMember(Name="files")]
		public ObservableCollection<FileMeta> Files { get; } = new ObservableCollection<FileMeta>();

		/// <summary>
		/// Some remarks for the order
		/// </summary>
		string _Remarks = "";
		#endregion

		#region c-tors


		/// <summary>
		/// Name starts as the localized display name, so a new order shows a readable title before
		/// any data is set.
		/// </summary>
		public OrderMinimum()
		{
			Name = Strings.Shared_OrderMinimumDisplayName;

			// handle own changes to files
			Files.CollectionChanged += OnFilesChanged;
			// Files is still empty here, so this loop subscribes nothing yet; items added later
			// are hooked up through OnFilesChanged.
			foreach (FileMeta lFileMeta in Files)
			{
				lFileMeta.PropertyChanged += OnFilePropChanged;
			}

			// validation: files
			RegisterValidatableProperty("Files", () => BooleanValidation(Files.Count > 0));		// user-alert, if no files
			// Kept apart from "Files" so an empty list gives one alert only, not a second one for
			// content.
			RegisterValidatableProperty("FilesContent", () =>
			{
				if (Files.Count <= 0)											// user may construct a case file-less (but will be alerted above)
					return null;

				// Returns false at the first file with any error, so the result is all-or-nothing
				// over the files.
				return BooleanValidation(TestFilesContentValid());				// test each file <=> no errors
			});

		}


		/// <summary>
		/// call from derived classes on connection to (new) files
		/// </summary>
		void OnFilesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// External listeners are told first, before the property change and before item
			// subscriptions are updated.
			FilesChanged?.Invoke(this, e);

			RaisePropertyChanged("Files");													// property of myself

			// Subscribes added items and unsubscribes removed ones, so edits inside a file
			// revalidate the order through OnFilePropChanged.
			e.SubscribeItemPropertyChanged<FileMeta>(OnFilePropChanged);                    // property of scans
		}


		/// <summary>
		/// call from items of Files (FileMeta, Scan)
		/// </summary>
		protected virtual void OnFilePropChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any file property change marks the content validation dirty, whatever property it
			// was.
			RaisePropertyChanged("FilesContent");
		}

		#endregion

		#region Helper Properties
		/// <summary>
		/// Orders may become valid first after some delay, so the view can trigger this external. 
		/// </summary>
		bool _IsScansReady;
		public bool IsScansReady
		{
			get { return _IsScansReady; }
			protected set { SetProperty(ref _IsScansReady, value); }
		}


		/// <summary>
		/// The point of time sending to cloud / lab.
		/// </summary>
		DateTime _SentTime = new DateTime(0);
		/// <summary>
		/// The zero-tick DateTime is the "not sent yet" value of a new order.
		/// </summary>
		[DataMember(Name = "sent-time")]		// yes - we need to redeclare this field's standard data (see also in OrderConfigurable)
		public DateTime SentTime
		{
			get { return _SentTime; }
			set { SetProperty(ref _SentTime, value); }
		}


		/// <summary>
		/// Event for comfortable data-bind-free connecting to inner collection.
		/// </summary>
		public event Action<OrderMinimum, NotifyCollectionChangedEventArgs> FilesChanged;


		/// <summary>
		/// Folder and Name available.
		/// </summary>
		public bool FilesContent { get; }



		/// <summary>
		/// Recheck all files for being valid. Use for the case, I only need this result inside from outside and do not want to spread the callbacks all over the places.
		/// </summary>
		protected virtual bool TestFilesContentValid()
		{
			foreach (FileMeta lFileMeta in Files)
			{
				// The cast result is used without a null check, so every item in Files must derive
				// from ModelValidatableBase.
				ModelValidatableBase lValidatable = lFileMeta as ModelValidatableBase;				// all IFileMeta types are also FileMeta's, so this is safe.

				// Forces a fresh validation pass so Error reflects the file's current Folder and
				// Name.
				lValidatable.ValidateOnce();

				if (!String.IsNullOrEmpty(lValidatable.Error))   // IFileMeta.Error contains all differentiated errors from Folder and Name
				{
					return false;
				}
			}

			return true;
		}
		#endregion

		#region Optional data properties containing UI-Info
		/// <summary>
		/// remarks for the order
		/// </summary>
		[DataMember(Name = "remarks")]
		public string Remarks
		{
			get { return _Remarks; }
			// Null input throws. Text is capped at 10000 characters before invisible, surrogate
			// and private-use characters are removed, so the stored result may be shorter than
			// 10000.
			set { SetProperty(ref _Remarks, value.Take(10000).RemoveInvisible().RemoveSurrogatesAndPrivateUse().BuildString()); }
		}
		#endregion

		#region Methods
		protected override void OnStartValidation()
		{
			// Base validation starts before the files, so order-level rules are active when file
			// events begin to arrive.
			base.OnStartValidation();

			// Update all scan-files
			foreach (FileMeta lFileMeta in Files)
			{
				lFileMeta.StartValidation();
			}

		}


		protected override void OnStopValidation()
		{

			// Update all scan-files
			foreach (FileMeta lFileMeta in Files)
			{
				lFileMeta.StopValidation();
			}

			// Reverse order of OnStartValidation: files stop first, then the base.
			base.OnStopValidation();
			
		}


		protected override void OnClearValidationResults()
		{
			base.OnClearValidationResults();

			// Clear scan-files
			foreach (var lFileMeta in Files)
			{
				lFileMeta.ClearValidationResults();
			}
			
		}
		#endregion
	}
}
