using System.Collections;

namespace ParametersControl
{
	/// <summary>
	/// Classe en charge de la gestion de la configuration de l'application
	/// </summary>
	internal static class Parameters
	{
		private static IDictionary _dic = null;

		public static string Get(string key)
		{
			// Loaded once on first use; while the file cannot be read, every key reads null, as a
			// key missing from the file does.
			if (_dic == null)
			{
                _dic = DictionaryFactory.Load(
                // fichier de parametres
                "parameters.xml"
                // nom de section
                ,"Parameters");
			}
			return _dic == null ? null : (string)_dic[key];
		}

	}
}
