/*
 * Describes an order's identity, timestamps, creator and send state as a data contract with change
 * notification. Several identifiers are built on each read from CreationTime, Creator, DayUniqueId
 * and SerialNumber, and each starts with the creation day as yy-MM-dd. The OnPropertyChanged
 * override keeps IsSendEnabled true only while neither IsSent nor IsBeingSent is set.
 * BeforeSerialize lets outside code act just before the data contract serializer writes the
 * members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using at2.DotNet;
using at2.DotNetExtensions.Windows;
using Prism.Mvvm;
using Ralvirix.Models;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public abstract class OrderBase : ModelValidatableBase
	{
		protected static char[] _AllowedNumbersInId;
		protected static char[] _AllowedInId;

		/// <summary>
		/// Digits 0 to 9 minus any listed in StringExtensions.UndistinguishablesDigital, built on
		/// first read and then cached in the static field for all orders.
		/// </summary>
		protected static char[] AllowedNumbersInId
		{
			get
			{
				if (_AllowedNumbersInId == null)
				{
					_AllowedNumbersInId = Enumerable.Range('0', 10).Select(t => (char) t).Where(c => !StringExtensions.UndistinguishablesDigital.Contains(c)).ToArray();
				}

				return _AllowedNumbersInId;
			}
		}

		/// <summary>
		/// Uppercase A to Z minus the same excluded characters, followed by the allowed digits, so
		/// positions that draw from this set can also yield digits.
		/// </summary>
		protected static char[] AllowedInId
		{
			get
			{
				if (_AllowedInId == null)
				{
					_AllowedInId = Enumerable.Range('A', 26).Select(t => (char) t).Where(c => !StringExtensions.UndistinguishablesDigital.Contains(c)).Concat(AllowedNumbersInId).ToArray();
				}

				return _AllowedInId;
			}
		}

		/// <summary>
		/// Every third character (indices 2, 5, 8, ...) is drawn only from the digits, and the rest
		/// from letters and digits; for length 5 the pattern is any, any, digit, any, any. Length 0
		/// gives an empty string.
		/// </summary>
		public static string GenerateRandomId(int length)
		{
			var sb = new StringBuilder(length);
			char[] allowed = AllowedInId;
			char[] allowedNumbers = AllowedNumbersInId;
			for (int i = 0; i < length; i++)
			{
				if (((i % 3) == 2))
				{
					sb.Append(allowedNumbers[SingletonBase<Random>.Instance.Next(allowedNumbers.Length)]);
				}
				else
				{
					sb.Append(allowed[SingletonBase<Random>.Instance.Next(allowed.Length)]);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Generated once when an instance is constructed; on deserialization the stored value is
		/// restored rather than a new one generated.
		/// </summary>
		[DataMember(Name = "fixed-random-id")] public string FixedRandomId { get; private set; } = GenerateRandomId(5);

		/// <summary>
		/// Reads Creator.Number, so Creator must be set; the shape is
		/// day_creatorNumber_DayUniqueId.
		/// </summary>
		public string FixedUniqueId => DateTimeToString_Day(CreationTime)+"_"+Creator.Number+"_"+DayUniqueId;

		public string FixedUniqueIdOnlyNumbers => FixedUniqueId.Where(p => Char.IsDigit(p)).BuildString();

		public string ExchangeId => ExchangeIdGet();
		public string ExchangeIdNoCreator => ExchangeIdGet(false);
		/// <summary>
		/// With the creator the shape is day_Name_Number_extra_Serial, and without it
		/// day_extra_Serial. The extra part and its underscore appear only when the hook returns
		/// non-blank text, so the base hook gives day_Name_Number_Serial. A null Creator still
		/// contributes two underscores.
		/// </summary>
		private string ExchangeIdGet(bool pWithCreator = true)
		{
			string additionalInformation = ExchangeIdGet_AdditionalInformation();
			if (!string.IsNullOrWhiteSpace(additionalInformation))
				additionalInformation += "_";
			var creator = pWithCreator ? (Creator?.Name + "_" + Creator?.Number + "_") : "";
			return DateTimeToString_Day(CreationTime) + "_" + creator+ additionalInformation + SerialNumber;
		}
		protected virtual string ExchangeIdGet_AdditionalInformation()
		{
			return "";
		}


		private string _Name = "{OrderBase}";

		public string Name
		{
			get => _Name;
			protected set => SetProperty(ref _Name, value);
		}

		private DateTime _CreationTime = new DateTime(0L);

		[DataMember(Name = "creation-time")]
		public DateTime CreationTime
		{
			get => _CreationTime;
			set => SetProperty(ref _CreationTime, value);
		}

		private Customer _Creator;

		[DataMember(Name = "creator-instance")]
		public Customer Creator
		{
			get => _Creator;
			set => SetProperty(ref _Creator, value);
		}

		private string _DayUniqueId = "";

		[DataMember(Name = "number")]
		public string DayUniqueId
		{
			protected get => _DayUniqueId;
			set => SetProperty(ref _DayUniqueId, value);
		}

		private string _SerialNumber;

		[DataMember(Name = "serial")]
		public string SerialNumber
		{
			get => _SerialNumber;
			set => SetProperty(ref _SerialNumber, value);
		}

		protected string DateTimeToString_Day(DateTime p)
		{
			return p.ToString("yy-MM-dd");
		}

		private bool _IsSent;

		[DataMember(Name = "sent")]
		public bool IsSent
		{
			get => _IsSent;
			set => SetProperty(ref _IsSent, value);
		}

		private bool _IsBeingSent;

		public bool IsBeingSent
		{
			get => _IsBeingSent;
			set => SetProperty(ref _IsBeingSent, value);
		}

		private bool _IsSendEnabled = true;

		public bool IsSendEnabled
		{
			get => _IsSendEnabled;
			protected set => SetProperty(ref _IsSendEnabled, value);
		}

		[DataMember(Name = "todo-completed")] protected Dictionary<string, bool> _ToDoCompleted = new Dictionary<string, bool>();
		public IDictionary<string, bool> ToDoCompleted => _ToDoCompleted;

		private bool _IsDirty;

		public bool IsDirty
		{
			get => _IsDirty;
			set => SetProperty(ref _IsDirty, value);
		}

		public event Action<OrderBase> BeforeSerialize;
		[OnSerializing]
		private void OnBeforeSerialize(StreamingContext streamingContext)
		{
			BeforeSerialize?.Invoke(this);
		}

		public OrderBase()
		{
		}



		/// <summary>
		/// When the change comes from IsSent or IsBeingSent, IsSendEnabled is updated before the
		/// base call, so listeners of those changes already see the new value.
		/// </summary>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (e.From(nameof(IsSent)) || e.From(nameof(IsBeingSent)))
			{
				IsSendEnabled = !IsSent && !IsBeingSent;
			}

			base.OnPropertyChanged(e);
		}
	}
}
