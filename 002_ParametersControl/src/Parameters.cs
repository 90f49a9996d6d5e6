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
			// Loaded once on first use; a failed load leaves the field null and the next line
			// throws.
			if (_dic == null)
			{
                _dic = DictionaryFactory.Load(
                // fichier de parametres
                "parameters.xml"
                // nom de section
                ,"Parameters");
			}
			return (string)_dic[key];
		}

	}
}
