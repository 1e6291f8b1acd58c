/*
 * Defines a contract for writing strings and objects to files or streams, reading typed objects
 * back from files, and snapshot save or restore by path, plus a static known-type registration
 * helper.
 */
using System;
using System.IO;

using at2.DotNet;

namespace Ralvirix.EasyModel.Services
{
    public interface ISerializationService
    {
        void StringToFile(string pFolderPath, string pFileName, string pString);

        void ObjectToFile(object pObject, string pFolderPath, string pFileName);

        void ObjectToStream(object pObject, Stream targetStream);

        T FileToObject<T>(string pFolderPath, string pFileName);

        void CreateSnapshot(string pPath);

        void RestoreFromSnapshot(string pPath);

        public static void AddKnownType(Type p,string pKey)
        {
            // The type is stored in the PersistentPageTable singleton under a prefixed key, so key
            // "Order" becomes "knowntypes.Order".
            SingletonBase<PersistentPageTable>.Instance.Establish<Type>("knowntypes." + pKey, p);
        }
    }
}
