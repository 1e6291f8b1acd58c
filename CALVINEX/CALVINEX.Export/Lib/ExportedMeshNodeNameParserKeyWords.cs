/*
 * Holds the placeholder words that mesh node name templates can use, as public constants, and
 * builds the internal list that the parser matches placeholder text against.
 */
using System;
using System.Collections.Generic;

namespace CALVINEX.Export.Lib
{
	public class ExportedMeshNodeNameParserKeyWords
	{
		internal ExportedMeshNodeNameParserKeyWords()
		{
			// The parser finds a list entry case-insensitively and then compares it to these
			// constants with ==, so each entry must be the constant itself.
			this.keyWords = new List<string>();
			this.keyWords.Add(ComponentName);
			this.keyWords.Add(ComponentConfigName);
			this.keyWords.Add(BodyName);
			this.keyWords.Add(Index);
			this.keyWords.Add(Property);
		}

		internal List<string> GetKeyWords()
		{
			return this.keyWords;
		}

		public const string ComponentName = "ComponentName";

		public const string ComponentConfigName = "ComponentConfigName";

		public const string BodyName = "BodyName";

		public const string Index = "Index";

		public const string Property = "Property";

		private List<string> keyWords;
	}
}
