using System;
using System.Collections.Generic;
using System.IO;
using at2.DotNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prism.Events;
using Ralvirix.EasyModel.Models;

namespace Ralvirix.EasyModel.Services
{
	/// <summary>
	/// JSON by the data contracts: members by their DataMember names, the serialization hooks run, shared
	/// objects and cycles kept as references, and types that differ from the declared ones written by their
	/// known-type keys (ISerializationService.AddKnownType).
	/// </summary>
	public class SerializationService : ISerializationService
	{
		protected const string KNOWN_TYPES_PREFIX = "knowntypes.";

		protected IEventAggregator _EventAggregator;

		public SerializationService(IEventAggregator eventAggregator)
		{
			_EventAggregator = eventAggregator;
		}

		/// <summary>
		/// Known types by their keys; other types by their names.
		/// </summary>
		protected class KnownTypesBinder : ISerializationBinder
		{
			readonly DefaultSerializationBinder _Default = new DefaultSerializationBinder();
			readonly Dictionary<Type, string> _Keys = new Dictionary<Type, string>();

			public KnownTypesBinder()
			{
				foreach (var tPage in SingletonBase<PersistentPageTable>.Instance.Pages<Type>(KNOWN_TYPES_PREFIX))
				{
					_Keys.TryAdd(tPage.Value, tPage.Key.Substring(KNOWN_TYPES_PREFIX.Length));
				}
			}

			public void BindToName(Type pType, out string pAssemblyName, out string pTypeName)
			{
				if (_Keys.TryGetValue(pType, out pTypeName))
				{
					pAssemblyName = null;
					return;
				}
				_Default.BindToName(pType, out pAssemblyName, out pTypeName);
			}

			public Type BindToType(string pAssemblyName, string pTypeName)
			{
				if (pAssemblyName == null && SingletonBase<PersistentPageTable>.Instance.TryLookup(KNOWN_TYPES_PREFIX + pTypeName, out Type tType))
				{
					return tType;
				}
				return _Default.BindToType(pAssemblyName, pTypeName);
			}
		}

		protected JsonSerializer CreateSerializer()
		{
			return JsonSerializer.Create(new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto,
				PreserveReferencesHandling = PreserveReferencesHandling.Objects,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
				SerializationBinder = new KnownTypesBinder(),
				// Equal objects (e.g. two files of one path) are still separate objects.
				EqualityComparer = ReferenceEqualityComparer.Instance,
				Formatting = Formatting.Indented
			});
		}

		public void StringToFile(string pFolderPath, string pFileName, string pString)
		{
			Directory.CreateDirectory(pFolderPath);
			File.WriteAllText(Path.Combine(pFolderPath, pFileName), pString);
		}

		public void ObjectToFile(object pObject, string pFolderPath, string pFileName)
		{
			Directory.CreateDirectory(pFolderPath);
			using (var tStream = File.Create(Path.Combine(pFolderPath, pFileName)))
			{
				ObjectToStream(pObject, tStream);
			}
		}

		public void ObjectToStream(object pObject, Stream targetStream)
		{
			using (var tWriter = new StreamWriter(targetStream, leaveOpen: true))
			{
				// Declared as object, so the root's own type is always written.
				CreateSerializer().Serialize(tWriter, pObject, typeof(object));
			}
		}

		public T FileToObject<T>(string pFolderPath, string pFileName)
		{
			using (var tReader = new JsonTextReader(File.OpenText(Path.Combine(pFolderPath, pFileName))))
			{
				return (T)CreateSerializer().Deserialize(tReader, typeof(T));
			}
		}

		/// <summary>
		/// Collects a bundle from the subscribers of CreateSnapshotEvent and writes it to the path.
		/// </summary>
		public void CreateSnapshot(string pPath)
		{
			try
			{
				var tBundle = new SnapshotBundle();
				_EventAggregator.GetEvent<CreateSnapshotEvent>().Publish(tBundle);
				ObjectToFile(tBundle, Path.GetDirectoryName(pPath), Path.GetFileName(pPath));
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
		}

		/// <summary>
		/// Hands the bundle read from the path to the subscribers of RestoreFromSnapshotEvent; null when there
		/// is none or it cannot be read.
		/// </summary>
		public void RestoreFromSnapshot(string pPath)
		{
			SnapshotBundle tBundle = null;
			try
			{
				if (File.Exists(pPath))
					tBundle = FileToObject<SnapshotBundle>(Path.GetDirectoryName(pPath), Path.GetFileName(pPath));
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
			try
			{
				_EventAggregator.GetEvent<RestoreFromSnapshotEvent>().Publish(tBundle);
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
		}
	}
}
