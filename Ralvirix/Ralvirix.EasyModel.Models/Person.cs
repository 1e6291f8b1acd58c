/*
 * Holds a person's surname and forename, with validation rules chosen by the constructor. FullName
 * is derived as "Surname, Forename", or just the surname when the forename is empty. Assigning
 * FullName clears the forename and stores the whole cleaned value in Surname. Setting either name
 * part also raises a change for FullName, so bindings to it refresh.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Ralvirix.EasyModel.Localization;
using at2.DotNet;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class Person : ModelValidatableBase
    {
		public enum eValidationMode
		{
			NONE,
			FULL_NAME,
			INDIVIDUAL_NAMES,
		}


		public enum eNameSafeMode						// for use right in this class
		{
			PATH,
			LENGTH_ONLY,
		}
		protected eValidationMode _ValidationMode;      // for use after ser/deser (import data)	
		protected eNameSafeMode _NameSafeMode;


		/// <summary>
		/// FULL_NAME requires a non-blank FullName, INDIVIDUAL_NAMES requires both name parts to be
		/// non-blank, and NONE registers no rule.
		/// </summary>
		public Person(eValidationMode pValidationMode = eValidationMode.FULL_NAME, eNameSafeMode pNameSafeMode = eNameSafeMode.LENGTH_ONLY)
		{
			_ValidationMode = pValidationMode;
			_NameSafeMode = pNameSafeMode;

			// validation
			if (pValidationMode == eValidationMode.FULL_NAME)
				RegisterValidatableProperty("FullName", () => BooleanValidation(!String.IsNullOrWhiteSpace(FullName)));
			if (pValidationMode == eValidationMode.INDIVIDUAL_NAMES)
			{
				RegisterValidatableProperty("Forename", () => BooleanValidation(!String.IsNullOrWhiteSpace(Forename)));
				RegisterValidatableProperty("Surname", () => BooleanValidation(!String.IsNullOrWhiteSpace(Surname)));
			}
		}

		string _Surname = "";
		[DataMember(Name = "surname")]
		public string Surname
		{
			get { return _Surname; }
			set { if(SetProperty(ref _Surname, value)) RaisePropertyChanged("FullName"); ; }
		}


		string _Forename = "";
		[DataMember(Name = "forename")]
		public string Forename
		{
			get { return _Forename; }
			set { if(SetProperty(ref _Forename, RemoveUnwantedCharacters(value))) RaisePropertyChanged("FullName"); }
		}


		public string FullName
		{
			get { return string.IsNullOrEmpty(Forename) ? Surname : Surname + ", " + Forename; }
			set
			{
				// Clearing the forename first makes the getter return the surname alone. PATH mode
				// cuts to 64 characters and adapts them for file names; the other mode keeps up to
				// 256.
				Forename = "";

				if (_NameSafeMode == eNameSafeMode.PATH)
				{
					Surname = value.Take(64)
									.RemoveInvisible()
									.ReplaceForFilesystem()
									.BuildString()
									.TrimStart();
				}
				else
				{
					Surname = value.Take(256)
									.RemoveInvisible()
									.BuildString()
									.TrimStart();
				}
			}

		}

		/// <summary>
		/// Keeps every non-digit character, then trims leading whitespace: " 2Anna" gives "Anna".
		/// Only the forename setter applies this.
		/// </summary>
		protected string RemoveUnwantedCharacters(string p)
		{
			string ret = "";
			foreach (char c in p)
			{
				if (!Char.IsDigit(c))
					ret += c;
			}

			return ret.TrimStart();
		}
	}
}
