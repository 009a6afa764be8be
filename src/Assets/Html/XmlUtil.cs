/*
 * Loads an XML file under StreamingAssets, skipping comments, and returns the nodes matching an
 * XPath expression. filePath is appended directly to the folder path, so it needs its own leading
 * separator, as in /data.xml.
 */
using System.IO;
using UnityEngine;
using System.Xml;
using UnityEngine.UI;
using System.Security.Cryptography;
using TorsaVia.WorldBoss;
using Newtonsoft.Json;
using TMPro;


public class XmlUtil
{
    internal static XmlNodeList GetList(string filePath, string nodePath)
    {
        XmlDocument xmlDocument = new XmlDocument();
        XmlReaderSettings readerSettings = new XmlReaderSettings();
        readerSettings.IgnoreComments = true;


        XmlReader xmlReader = XmlReader.Create(Application.streamingAssetsPath + filePath, readerSettings);



        xmlDocument.Load(xmlReader);
        xmlReader.Close();
        XmlNodeList nodeList = xmlDocument.SelectNodes(nodePath);
        return nodeList;
    }
}
