/*
 * Hands out RSA helper objects from a cache keyed by an MD5 hash of the public key text, so
 * repeated requests for one key reuse a single helper. The static constructor creates the cache
 * and reads an XML public key from an application resource once. Default builds or fetches the
 * helper for that key.
 */
using BaseCore.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;

namespace PrepareLesson.Core.Helpers
{
    public static class RSACryptoBuilder
    {
        #region fields

        private const string MivevoRsaPublicKeyXmlRelativePath = @"Resources/Secret/MivevoRsaPublicKey.xml";
        /// <summary>
        /// Keyed by the MD5 of the key text so each distinct public key builds its helper once; Build
        /// locks the dictionary, so concurrent first calls build one helper.
        /// </summary>
        private static readonly Dictionary<string, RSACryptoServiceHelper> RSACryptoServices;
        private static readonly string DefaultPublicKey; 
        #endregion

        static RSACryptoBuilder()
        {
            RSACryptoServices = new Dictionary<string, RSACryptoServiceHelper>();
            // Runs on first use of the class; if the resource cannot be loaded, the error surfaces
            // as a type initialization failure.
            DefaultPublicKey = LoadDefaultPublicKey();
        }

        #region properties
        public static RSACryptoServiceHelper Default => Build(DefaultPublicKey); 
        #endregion

        #region methods

        #region load methods
        private static string LoadDefaultPublicKey()
        {
            var resource = Application.GetResourceStream(new Uri(MivevoRsaPublicKeyXmlRelativePath, UriKind.Relative));
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(resource.Stream);
            // InnerXml turns the whole document into one markup string, which is the text later
            // hashed and passed to the helper.
            return xmlDoc.InnerXml;
        } 
        #endregion

        public static RSACryptoServiceHelper Build(string publicKey)
        {
            // Key strings that differ in any character, even whitespace, hash differently and get
            // separate helpers.
            var md5 = HashHelper.MD5String(publicKey);
            lock (RSACryptoServices)
            {
                if (!RSACryptoServices.ContainsKey(md5))
                {
                    var cs = new RSACryptoServiceHelper(publicKey);
                    RSACryptoServices.Add(md5, cs);
                }
                return RSACryptoServices[md5];
            }
        }  
        #endregion
    }
}
