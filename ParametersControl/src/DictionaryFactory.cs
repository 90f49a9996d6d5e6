using System;

namespace ParametersControl
{
    //==============================================================================
    //				class DictionaryFactory
    //------------------------------------------------------------------------------
    ///<summary>
    /// Cette classe est en charge de la gestion des fichiers de configuration de l'IHM
    ///</summary>
    public static class DictionaryFactory
    {
        //------------------------------------------------------------------------------
        /// <summary>
        /// Charge un dictionnaire à partir de son fichier
        /// </summary>
        /// <param name="fileName">nom du fichier à lire</param>
        /// <param name="sectionName">section recherchée</param>
        /// <returns>le dictionnaire ou null si échec</returns>
        public static System.Collections.IDictionary Load(string fileName, string sectionName)
        {
            // Check file exists
            if (!System.IO.File.Exists(fileName))
            {
                // A missing file yields null rather than an exception, so callers must handle a
                // null dictionary.
                return null;
            }
            System.Xml.XmlTextReader xmlReader = null;
            try
            {
                xmlReader = new System.Xml.XmlTextReader(fileName);
                // Clearing the resolver stops the reader from fetching external DTDs or entities
                // referenced by the file.
                xmlReader.XmlResolver = null;
            }
            catch (Exception)
            {
                return null;
            }
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.Load(xmlReader);
            }
            catch(Exception)
            {
                // A malformed document is treated like a missing one: GetConfig returns null for a
                // null document.
                document =null;
            }
            // The reader is closed on both paths, since a failed load does not throw out of this
            // method.
            xmlReader.Close();
            return GetConfig(sectionName, document);
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Sauvegarde un dictionnaire dans un fichier xml
        /// </summary>
        /// <param name="dico">dictionnaire</param>
        /// <param name="filename">nom du fichier</param>
        /// <param name="sectionName">nom de la section</param>
        public static void Save(System.Collections.IDictionary dico, string filename, string sectionName)
        {
            System.Xml.XmlTextWriter  file = null;
            try
            {
                file = new System.Xml.XmlTextWriter(filename, System.Text.Encoding.UTF8);
                file.Formatting = System.Xml.Formatting.Indented;
                // Passing true marks the document standalone="yes", so it has no external
                // declarations.
                file.WriteStartDocument(true);
                file.WriteStartElement(sectionName);
                foreach(string key in dico.Keys)
                {
                    file.WriteStartElement("add");
                    file.WriteAttributeString("key", key);
                    // The cast throws for a non-string value; the exception is then rewrapped as a
                    // save error.
                    file.WriteAttributeString("value", (string)dico[key]);
                    file.WriteEndElement();
                }
                file.WriteEndElement();
                file.WriteEndDocument();
                file.Flush();
                file.Close();
            }
            catch(Exception e)
            {
                // On wrappe l'exception pour ne pas avoir directement les classes XML
                throw new Exception("Save Error - "+e.Message);
            }
            finally
            {
                if(file!=null)
                {
                    // Closing a second time after a successful save is harmless; this call covers
                    // the failure path.
                    file.Close();
                }
                
           }
        }


        //------------------------------------------------------------------------------
        /// <summary>
        /// Compare 2 dictionnaires
        /// </summary>
        /// <param name="origin">valeur d'origine</param>
        /// <param name="target">valeur cible</param>
        ///<returns>true si identique</returns>
        public static bool Compare(System.Collections.IDictionary origin, System.Collections.IDictionary target)
        {
            if((target == null)||(origin==null))
            {
                // Two null dictionaries compare equal; one null and one non-null compare
                // different.
                return (target == origin);
            }
            // Même nombre de valeurs ?
            if(target.Count != origin.Count)
            {
                return false;
            }
            // Chaque valeur est la même ?
            try
            {
                foreach (string key in origin.Keys)
                {
                    // A key missing from target reads as null, so it differs unless origin maps
                    // that key to null.
                    if ((string)origin[key] != (string)target[key])
                    {
                        return false;
                    }
                }
            }
            catch(Exception)
            {
                // A non-string key or value makes the cast throw, which is reported as
                // "different".
                return false;
            }

            return true;
        }


        //------------------------------------------------------------------------------
        /// <summary>
        /// Recherche dans le document la section recherchée
        /// </summary>
        /// <param name="elementName">nom de l'élément recherché</param>
        /// <param name="dicoFile">document xml contenant la configuration</param>
        /// <returns>le dictionnaire de l'élément recherché s'il existe,null sinon</returns>
        private static System.Collections.IDictionary GetConfig(string elementName, System.Xml.XmlDocument dicoFile)
        {
            if (dicoFile == null)
            {
                return null;
            }

            try
            {
                System.Xml.XmlNodeList nodeList = dicoFile.GetElementsByTagName(elementName);
                foreach (System.Xml.XmlNode node in nodeList)
                {
                    // The extra check on LocalName means a prefixed name like "p:Parameters"
                    // passed in never matches.
                    if (node.LocalName == elementName)
                    {
                        // DictionarySectionHandler reads the add/remove/clear children with key
                        // and value attributes, the same shape Save writes.
                        return (System.Collections.IDictionary)new System.Configuration.DictionarySectionHandler().Create(null, null, node);
                    }
                }
            }
            catch(Exception)
            {
                return null;
            }
            return null;
        }
    }
}
