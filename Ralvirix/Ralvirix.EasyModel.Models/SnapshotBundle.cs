/*
 * Ordered list of key and object pairs, serialized as entries, with typed lookup by key.
 */
using at2.DotNet;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class SnapshotBundle
	{
		[DataContract]
		public class Entry
		{
			[DataMember(Name = "key")]
			public string Key;

			[DataMember(Name="instance")]
			public object Instance;
		}

		[DataMember(Name = "entries")]
		protected ICollection<Entry> _Entries = new List<Entry>();

		/// <summary>
		/// Appends without checking for an existing key, so duplicates are kept.
		/// </summary>
		public void Add<T>(string pKey, T pInstance)
		{
			_Entries.Add(new Entry() { Key = pKey, Instance = pInstance });
		}

		/// <summary>
		/// Returns the first entry whose key matches. A matching key holding an instance of another
		/// type, or no match at all, fails Require.
		/// </summary>
		public T Get<T>(string pKey) where  T : class
		{

			foreach (var entry in _Entries)
			{
				if (entry.Key == pKey)
				{
					ExceptionErrorHandling.Require(entry.Instance is T, "entry instance type matches");
					return (entry.Instance as T);
				}
			}

			ExceptionErrorHandling.Require(false, "entry with key " + pKey + " found");
			return default(T);
		}
	}
}
