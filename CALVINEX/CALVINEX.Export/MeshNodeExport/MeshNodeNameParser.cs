/*
 * Expands a node name template by replacing each ${...} placeholder with model, component,
 * configuration, body, counter or custom property values. The template is fixed when the object is
 * built, and each ParseNodeName call rewrites a copy of it. Placeholders are scanned from left to
 * right. The caller's counter is passed by reference, so numbering carries over from one call to
 * the next.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MeshNodeExport
{
	internal class MeshNodeNameParser
	{
		private readonly CALVINEX.Export.Lib.ExportedMeshNodeNameParserKeyWords keyWords;

		private readonly string nameTemplate;

		internal MeshNodeNameParser(string sourceName)
		{
			this.keyWords = new CALVINEX.Export.Lib.ExportedMeshNodeNameParserKeyWords();
			// Null or whitespace templates are stored as empty, and ParseNodeName then returns the
			// empty string without looking at any argument.
			this.nameTemplate = ((!string.IsNullOrWhiteSpace(sourceName)) ? sourceName : string.Empty);
		}

		internal string ParseNodeName(IModelDoc2 swModel, IComponent2 component, string configName, string bodyName, PropertyStore.PropertyDictionary properties, ref int nodeNameIndex)
		{
			string text = this.nameTemplate;
			if (string.IsNullOrWhiteSpace(text))
			{
				return text;
			}
			int searchStart = 0;
			int tokenStart = text.IndexOf("${", searchStart);
			while (tokenStart >= 0)
			{
				// Without a closing brace, parsing stops and the rest of the template is left as
				// it is.
				int tokenEnd = text.IndexOf("}", tokenStart);
				if (tokenEnd < 0)
				{
					break;
				}
				string token = text.Substring(tokenStart, tokenEnd - tokenStart + 1);
				string before = text;
				if (token.Contains("\""))
				{
					int separator = token.IndexOf("\"");
					if (separator >= 0)
					{
						// A quoted token is split at its first quote. For ${Property"Mass},
						// keyName is "Property" and expectedKey is "Mass", the text up to the
						// closing brace. Quoted tokens with any other keyName stay unchanged.
						string keyName = token.Substring(2, separator - 2);
						string expectedKey = token.Substring(separator + 1, token.Length - separator - 2);
						if (string.Compare(keyName, CALVINEX.Export.Lib.ExportedMeshNodeNameParserKeyWords.Property, true) == 0)
						{
							var val = properties.Properties.ToArray().FirstOrDefault((KeyValuePair<string, string> kvp) => string.Equals(kvp.Key, expectedKey, StringComparison.InvariantCultureIgnoreCase));
							// When no property matches, FirstOrDefault returns a default pair with
							// a null key, so the token is removed.
							if (!string.IsNullOrWhiteSpace(val.Key))
							{
								text = text.Replace(token, val.Value);
							}
							else
							{
								text = text.Replace(token, string.Empty);
							}
						}
					}
				}
				else
				{
					string name = token.Substring(2, token.Length - 3);
					// Unknown names give null and match no branch, so the token stays in the text.
					string keyWord = this.keyWords.GetKeyWords().FirstOrDefault((string s) => string.Equals(s, name, StringComparison.InvariantCultureIgnoreCase));
					if (keyWord == CALVINEX.Export.Lib.ExportedMeshNodeNameParserKeyWords.ComponentName)
					{
						if (component != null)
						{
							text = text.Replace(token, component.Name2);
						}
						else
						{
							text = text.Replace(token, Path.GetFileNameWithoutExtension(swModel.GetTitle()));
						}
					}
					else if (keyWord == CALVINEX.Export.Lib.ExportedMeshNodeNameParserKeyWords.ComponentConfigName)
					{
						text = text.Replace(token, configName);
					}
					else if (keyWord == CALVINEX.Export.Lib.ExportedMeshNodeNameParserKeyWords.BodyName)
					{
						text = text.Replace(token, bodyName);
					}
					else if (keyWord == CALVINEX.Export.Lib.ExportedMeshNodeNameParserKeyWords.Index)
					{
						// Replace swaps every copy of the token at once. With a counter of 4,
						// "${Index}_${Index}" becomes "5_5", and the counter ends at 5.
						nodeNameIndex++;
						text = text.Replace(token, nodeNameIndex.ToString());
					}
				}
				// A token left unchanged would be found again forever, so the search moves past
				// it. After a replacement the search restarts at the same point, because positions
				// have shifted.
				if (text == before)
				{
					searchStart = tokenStart + 1;
				}
				tokenStart = text.IndexOf("${", searchStart);
			}
			return text;
		}
	}
}
