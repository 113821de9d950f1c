/*
 * Converts manifest XML text into an IARPManifest of content configs and view configs, and writes
 * a manifest back out as XML. ManifestFromText first makes a forward-only pass with GetVersionInfo
 * to find the manifest version, then hands the text to a version-specific parser. Versions 0 and 1
 * are both handled by the V0 parser, and only version 0 can be generated. The V0 parser loads an
 * XmlDocument and walks it with a family of *FromNode_V0 builders, one per element kind. Each
 * builder first runs CheckAndApplyOverrides, which can rewrite the node's own attributes in place,
 * and only then reads them, so override results shape everything parsed afterwards. The attribute
 * helpers at the end turn attribute strings into typed values through StringConverter and feed
 * them to setter callbacks.
 */
using UnityEngine;
using System.Xml;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Zenvoro.Misc;

namespace Zenvoro.Content.ARP
{	
	/// <summary>
	/// Stateless parser and writer: every member is static and works only on its arguments, so
	/// calls can be made in any order and nothing is cached between them.
	/// </summary>
	public class ARPManifestParser { 


		//
		// Statics
		//
        private static int ManifestGenVersionNumber
        {
            get
            {
                // Version 0 is the only version TextFromManifest(manifest, info) can generate, so
                // this value must stay within the versions that switch handles or the
                // single-argument overload will always throw.
                return 0;
            }
        }

        private static IARPManifestInfo ManifestGenVersionInfo
        {
            get
            {
                // A fresh info object is built on each read, so callers never share or mutate one
                // instance; only Version is set, and Platform stays at whatever ARPManifestInfo's
                // constructor gives it.
                ARPManifestInfo info = new ARPManifestInfo();
                info.Version = ManifestGenVersionNumber;
                return info;
            }
        }

        /// <summary>
        /// Validates both arguments, reads the version number from the text, and dispatches to the
        /// parser for that version. Malformed XML surfaces as an XmlException from the version pass
        /// before any config is built. A version with no matching case, for example a VersionNumber
        /// of 2, ends in NotImplementedException instead of a partial manifest.
        /// </summary>
        public static IARPManifest ManifestFromText(string txt, IARPAppInfo appInfo)
        {
            if (string.IsNullOrEmpty(txt))
            { throw new ArgumentNullException("txt", "ARPManifestParser.ManifestFromText: Manifest text not provided."); }

            if (appInfo == null)
            { throw new ArgumentNullException("appInfo", "ARPManifestParser.ManifestFromText: App info not provided."); }

            // This is the first of two parses of the same text; it only collects the VersionInfo
            // values so the dispatch below can choose a parser before the full document is loaded.
            IARPManifestInfo info = GetVersionInfo(txt);

            if (info == null)
            { throw new Exception("Could not find a manifest version in the provided text."); }

            // When the text has no ManifestVersion element, or its value is not an integer,
            // Version keeps ARPManifestInfo's default, and that default decides which case is
            // taken.
            switch (info.Version)
            {
                case 0:
                    return ManifestFromText_V0(txt, appInfo);
                // Version 1 text is accepted here but routed through the V0 builders, so any
                // version-1-only elements are ignored unless the V0 code matches their names.
                case 1:
                    return ManifestFromText_V1(txt, appInfo);
            }

            throw new NotImplementedException("Can not parse manifest of version: " + info.Version);
        }

        /// <summary>
        /// Writes the manifest using the generator version from ManifestGenVersionInfo, which is
        /// currently 0.
        /// </summary>
        public static string TextFromManifest(IARPManifest manifest)
        {
            return TextFromManifest(manifest, ManifestGenVersionInfo);
        }

        /// <summary>
        /// versionInfo is dereferenced without a null check, so callers must pass an info object;
        /// only its Version chooses the writer, and the written platform comes from the manifest
        /// itself, not from this argument.
        /// </summary>
        public static string TextFromManifest(IARPManifest manifest, IARPManifestInfo versionInfo)
        {
            int version = versionInfo.Version;

            switch(version)
            {
                case 0:
                    return TextFromManifest_V0(manifest);
            }

            throw new NotImplementedException("Can not generate manifest of version: " + version);
        }

        //
        // Private statics
        //
        private static void WriteVersionInfo(XmlWriter xmlWriter, IARPManifestInfo versionInfo)
        {
            // Emits a VersionInfo block with ManifestVersion and PlatformVersion children, adding
            // explicit newline and tab whitespace between elements so the output is indented by
            // hand. GetVersionInfo reads back only the numeric VersionNumber attributes, so the
            // platform is written both as its enum integer and as its name, and only the integer
            // matters for parsing.
            xmlWriter.WriteWhitespace("\n");
            xmlWriter.WriteStartElement("VersionInfo");

            xmlWriter.WriteWhitespace("\n\t");
            xmlWriter.WriteStartElement("ManifestVersion");
            xmlWriter.WriteAttributeString("VersionNumber", versionInfo.Version.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteWhitespace("\n\t");
            xmlWriter.WriteStartElement("PlatformVersion");
            // The platform is written as its integer value because GetVersionInfo parses
            // PlatformVersion/VersionNumber with int.TryParse and casts it back to
            // ContentPlatform; writing the name here would not round-trip.
            xmlWriter.WriteAttributeString("VersionNumber", ((int)versionInfo.Platform).ToString());
            xmlWriter.WriteAttributeString("VersionString", versionInfo.Platform.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteWhitespace("\n");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteWhitespace("\n");
        }

        /// <summary>
        /// Scans the whole document with a forward-only reader and records the Name of any
        /// ManifestInfo element plus the numbers in ManifestVersion and PlatformVersion. Elements
        /// are matched by name wherever they appear, not only under VersionInfo, and a later
        /// occurrence overwrites an earlier one. A new info object is returned even when none of
        /// these elements exist.
        /// </summary>
        private static IARPManifestInfo GetVersionInfo(string manifestTxt)
        {
            ARPManifestInfo info = new ARPManifestInfo();

            StringReader strReader = new StringReader(manifestTxt);
            XmlTextReader xmlReader = new XmlTextReader(strReader);
            // A null resolver stops the reader from loading external resources that the text
            // refers to, such as an external DTD, so parsing depends only on the supplied string.
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                // IsStartElement moves past non-content nodes and tests for a start tag, so end
                // tags, text and whitespace are skipped and only opening or empty elements reach
                // the name switch.
                if (!xmlReader.IsStartElement())
                {
                    continue;
                }

                switch (xmlReader.Name)
                {
                    case "ManifestInfo":
                        info.Name = xmlReader["Name"];
                        break;

                    case "ManifestVersion":
                        {
                            string verStr = xmlReader["VersionNumber"];
                            int ver;
                            // A value that is not an integer, for example VersionNumber="v1",
                            // leaves Version unchanged instead of throwing, so dispatch then falls
                            // back to the default version.
                            if (int.TryParse(verStr, out ver))
                            { info.Version = ver; }
                            break;
                        }
                    case "PlatformVersion":
                        {
                            string platStr = xmlReader["VersionNumber"];
                            int plat;
                            if (int.TryParse(platStr, out plat))
                            { info.Platform = (ContentPlatform)plat; }
                            break;
                        }
                }
            }

            // The XmlTextReader and StringReader are not closed here; they only wrap the in-memory
            // string.
            return info;
        }

        /// <summary>
        /// Serialises a manifest as version-0 XML: a Document root holding VersionInfo and a
        /// ContentConfigs list with one ContentConfig element per non-null config. Only top-level
        /// content configs are written, each with Name, Path and ContentType, plus ThreeD, MinD and
        /// MaxD for audio configs. View configs, levels, platforms and child configs are not
        /// written by this method.
        /// </summary>
        private static string TextFromManifest_V0(IARPManifest manifest)
        {
            if(manifest == null)
            { throw new ArgumentNullException("manifest"); }

            // A StringWriter reports UTF-16 encoding, so WriteStartDocument declares utf-16 in the
            // XML header; LoadXml on the returned string accepts that because it parses text, not
            // bytes.
            StringWriter stringWriter  = new StringWriter();
            XmlWriter  xmlWriter       = new XmlTextWriter(stringWriter);

            xmlWriter.WriteStartDocument();
            xmlWriter.WriteWhitespace("\n");

            xmlWriter.WriteStartElement("Document");

            //Write the version info
            IARPManifestInfo info = manifest.VersionInfo;
            ARPManifestInfo outInfo = new ARPManifestInfo();
            // The output version is forced to 0 whatever the manifest's own VersionInfo says, so
            // the text always matches the only writer available; a manifest with no VersionInfo
            // writes Platform as Unknown.
            outInfo.Platform = info == null ? ContentPlatform.Unknown : info.Platform;
            outInfo.Version = 0;
            WriteVersionInfo(xmlWriter, outInfo);

            //Write the content configs
            xmlWriter.WriteStartElement("ContentConfigs");
            // Null entries in the returned array are skipped, so the element count can be lower
            // than the array length.
            IContentConfig[] contentCfgs = manifest.GetAllContentConfigs();
            foreach(IContentConfig current in contentCfgs)
            {
                //Write the content config
                if(current == null)
                { continue; }

                // Indent level 1 places each ContentConfig on its own line, one tab inside
                // ContentConfigs.
                WriteElementForConfig_V0(xmlWriter, current, "ContentConfig", 1);
            }
            xmlWriter.WriteWhitespace("\n");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteWhitespace("\n");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
                
            // The text is captured before the writers are closed; WriteEndDocument has already
            // closed every open element, so the string is complete.
            string returnStr = stringWriter.ToString();
            xmlWriter.Close();
            stringWriter.Close();
            return returnStr;
        }

        private static void WriteElementForConfig_V0(XmlWriter xmlWriter, IContentConfig cfg, string elementName, int indentLevel)
        {
            // The prefix is a newline followed by indentLevel tabs; for example indentLevel 2
            // gives "\n\t\t", and 0 or a negative level gives just "\n". It is built before the
            // null check, so a null cfg costs only this string.
            string prefix = string.Format("\n{0}", indentLevel <= 0 ? string.Empty : new string('\t', indentLevel));

            if(cfg == null)
            { return; }

            xmlWriter.WriteWhitespace(prefix);
            xmlWriter.WriteStartElement(elementName);

            xmlWriter.WriteAttributeString("Name", cfg.Name);
            // Path holds the Url when the config is explicitly a URL and the relative file path
            // otherwise, so both kinds come back through the single Path attribute that
            // ContentConfigFromNode_V0 reads.
            xmlWriter.WriteAttributeString("Path", cfg.IsExplicitlyUrl ? cfg.Url : cfg.RelativeFilePath);
            // The enum name written here, such as "Audio", is read back by
            // ContentTypeFromString_V0, whose lower-cased switch or Enum.Parse fallback maps it to
            // the same value.
            xmlWriter.WriteAttributeString("ContentType", cfg.Type.ToString());

            // Audio configs get three extra attributes; any other interface-specific settings on
            // other config types are not serialised.
            if(cfg is IContentConfig_Audio)
            {
                IContentConfig_Audio audioCfg = cfg as IContentConfig_Audio;
                xmlWriter.WriteAttributeString("ThreeD", audioCfg.ThreeDSound.ToString());
                xmlWriter.WriteAttributeString("MinD", audioCfg.MinDistance.ToString());
                xmlWriter.WriteAttributeString("MaxD", audioCfg.MaxDistance.ToString());
            }


            xmlWriter.WriteEndElement();
        }


        /// <summary>
        /// Version-1 manifests use the version-0 parser unchanged.
        /// </summary>
        private static IARPManifest ManifestFromText_V1(string manifestTxt, IARPAppInfo appInfo)
        {
            return ManifestFromText_V0(manifestTxt, appInfo);
        }


        /// <summary>
        /// Builds the manifest by combining the version info from a reader pass with an XmlDocument
        /// walk over the config containers. Each direct child of a container is tried as a view
        /// config or a content config, and children that build nothing are dropped without error.
        /// Because overrides edit attributes on the loaded document, every builder sees the
        /// already-modified values.
        /// </summary>
        private static IARPManifest ManifestFromText_V0(string manifestTxt, IARPAppInfo appInfo)
        {
            ARPManifest manifest = new ARPManifest();
            // The version info is read again here, so the manifest stores the same values that
            // ManifestFromText used for dispatch.
            manifest.SetVersionInfo(GetVersionInfo(manifestTxt));

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // LoadXml throws XmlException on malformed text; by default it drops whitespace-only
            // text nodes, but comments stay in ChildNodes and reach the switch below as
            // "#comment".
            doc.LoadXml(manifestTxt);

            // The union selects the ContentConfigs, ViewConfigs and ChannelConfigs containers that
            // are direct children of the root Document element; containers nested deeper, or under
            // a differently named root, are not read. The result comes back in document order, and
            // all three containers are handled the same way.
            XmlNodeList cfgNodeList = doc.SelectNodes("/Document/ContentConfigs | /Document/ViewConfigs | /Document/ChannelConfigs");
            for(int i = 0; i < cfgNodeList.Count; i++)
            {
                XmlNodeList childNodes = cfgNodeList.Item(i).ChildNodes;
                for(int j = 0; j < childNodes.Count; j++)
                {
                    XmlNode currNode = childNodes[j];

                    // Dispatch is by element name, not by container, so a ViewConfig placed under
                    // ContentConfigs is still built as a view, and a content element under
                    // ViewConfigs is built as content.
                    switch(currNode.Name)
                    {
                        case "ViewConfig":
                            {
                                IViewConfig viewConfig = ViewConfigFromNode_V0(currNode, appInfo);
                                if (viewConfig != null)
                                { manifest.AddViewConfig(viewConfig); }
                                break;
                            }

                        // Any other node, including comments and unknown elements, is handed to
                        // AttemptToGenerateContentConfigFromNode_V0, which returns false for names
                        // it does not know, so such nodes are dropped quietly.
                        default:
                            {
                                IContentConfig cfg;
                                if (AttemptToGenerateContentConfigFromNode_V0(currNode, appInfo, out cfg))
                                { manifest.AddContentConfig(cfg); }
                                break;
                            }
                    }
                }
            }

            return manifest;
        }


		//
		// Private statics
		//
        private static ContentType ContentTypeFromString_V0(string str)
        {
            // Maps a ContentType attribute string to the enum. The lower-cased aliases are tried
            // first, so matching is case-insensitive for them; for example "PANO" becomes "pano"
            // and gives Panorama. Other strings fall through to Enum.Parse with the original
            // casing.
            if(!string.IsNullOrEmpty(str))
            {
                string lowerStr = str.ToLower();

                switch(lowerStr)
                {
                    case "obj":
                        return ContentType.Obj;
                    case "collada":
                        return ContentType.Collada;

                    case "assetbundle":
                        return ContentType.AssetBundle;

                    case "texture":
                        return ContentType.Texture;
                    case "video":
                        return ContentType.Video;
                    case "audio":
                        return ContentType.Audio;
                    case "qcardataset":
                        return ContentType.QCARDataset;
                    case "webpage":
                        return ContentType.WebPage;
                    case "channelui":
                        return ContentType.ChannelUI;
                    case "sceneui":
                        return ContentType.SceneUI;
                    // Two spellings map to one value: "pano" and "panorama" both give Panorama,
                    // and "panohotspot" and "panoramahotspot" both give PanoramaHotspot.
                    case "pano":
                    case "panorama":
                        return ContentType.Panorama;
                    case "panohotspot":
                    case "panoramahotspot":
                        return ContentType.PanoramaHotspot;
                }

                try
                {
                    // Enum.Parse without an ignore-case flag needs exact enum-name casing and also
                    // accepts numeric strings; anything it rejects throws, the empty catch
                    // swallows it, and the result becomes ContentType.Unknown, which leads to a
                    // plain ContentConfig in the builder.
                    return (ContentType)System.Enum.Parse(typeof(ContentType), str);
                }
                catch
                { }
            }

            return ContentType.Unknown;
        }

        private static ContentPlatform ContentPlatformFromString_V0(string str)
        {
            // Unlike the content-type mapping, there is no Enum.Parse fallback here, so any string
            // outside these aliases, for example "linux", returns ContentPlatform.Unknown. "mac"
            // and "osx" both map to OSX.
            if (!string.IsNullOrEmpty(str))
            {
                string lowerStr = str.ToLower();

                switch (lowerStr)
                {
                    case "android":
                        return ContentPlatform.Android;

                    case "ios":
                        return ContentPlatform.iOS;
                        
                    case "mac":
                    case "osx":
                        return ContentPlatform.OSX;
                        
                    case "windows":
                        return ContentPlatform.Windows;
                        
                    case "windowsphone":
                        return ContentPlatform.WindowsPhone;
                }
            }

            return ContentPlatform.Unknown;
        }


        /// <summary>
        /// Maps a ViewType attribute to the enum. It tries lower-cased aliases first and then a
        /// case-sensitive Enum.Parse whose exceptions are swallowed. An unrecognised or empty
        /// string returns ViewType.Unknown, and ViewConfigFromNode_V0 builds no view for that
        /// value.
        /// </summary>
        private static ViewType ViewTypeFromString_V0(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                string lowerStr = str.ToLower();

                switch(lowerStr)
                {
                    case "standardcamera":
                        return ViewType.StandardCamera;
                    case "vuforia":
                        return ViewType.Vuforia;
                }

                try
                {
                    return (ViewType)System.Enum.Parse(typeof(ViewType), str);
                }
                catch
                { }
            }

            return ViewType.Unknown;
        }

        /// <summary>
        /// Reads an integer attribute from a positioned XmlReader and returns defaultValue unless
        /// StringConverter.TryImportInt accepts the attribute text.
        /// </summary>
        private static int XmlReaderAttributeToInt(XmlReader xmlReader, string name, int defaultValue)
        {
            int retVal = defaultValue;

            int tryVal;
            if (StringConverter.TryImportInt(xmlReader[name], out tryVal))
            {
                retVal = tryVal;
            }

            return retVal;
        }


        /// <summary>
        /// Maps a content element's name to a builder and reports whether a config came out.
        /// ContentConfig takes its type from its ContentType attribute, while the specialised
        /// element names preset the default type that ContentConfigFromNode_V0 uses when that
        /// attribute is missing. An unknown name, a disabled node or a platform the app cannot
        /// handle all return false with config null.
        /// </summary>
        private static bool AttemptToGenerateContentConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo, out IContentConfig config)
        {
            switch(xmlNode.Name)
            {
                case "ContentConfig":
                    config = ContentConfigFromNode_V0(xmlNode, appInfo);
                    break;

                case "AssetBundleContentConfig":
                    config = ContentConfigFromNode_V0(xmlNode, appInfo, ContentType.AssetBundle);
                    break;

                // config is set to null first because an out parameter must be assigned on every
                // path, including when the base config is skipped.
                case "AnalyticsContentConfig":
                    {
                        config = null;

                        // The base config is parsed first, so overrides, the Enable flag and the
                        // platform filter are applied before the analytics-specific wrapper is
                        // created; a skipped base means no analytics config either.
                        IContentConfig baseCfg = ContentConfigFromNode_V0(xmlNode, appInfo);
                        if (baseCfg != null)
                        {
                            // The XmlNodeReader starts before the node, and one Read() positions
                            // it on the element itself, so CreateFromXML can read the element's
                            // attributes, including any that overrides have just changed.
                            XmlReader xmlReader = new XmlNodeReader(xmlNode);
                            xmlReader.Read();
                            IContentConfig_Analytics cfg = ContentConfig_Analytics.CreateFromXML(xmlReader, baseCfg);
                            if (cfg != null)
                            { config = cfg; }

                            xmlReader.Close();
                        }
                        break;
                    }

                // Same two-step build as the analytics case. The base config comes from the node's
                // own ContentType, defaulting to Unknown, and the audio wrapper is created around
                // it from the same element.
                case "AudioContentConfig":
                    {
                        config = null;

                        IContentConfig baseCfg = ContentConfigFromNode_V0(xmlNode, appInfo);
                        if (baseCfg != null)
                        {
                            XmlReader xmlReader = new XmlNodeReader(xmlNode);
                            xmlReader.Read();
                            IContentConfig_Audio cfg = ContentConfig_Audio.CreateFromXML(xmlReader, baseCfg);
                            if (cfg != null)
                            { config = cfg; }
                            
                            xmlReader.Close();
                        }
                        break;
                    }

                case "TextureContentConfig":
                    config = ContentConfigFromNode_V0(xmlNode, appInfo, ContentType.Texture);
                    break;

                case "PanoHotspotConfig":
                case "PanoramaHotspotConfig":
                    config = ContentConfigFromNode_V0(xmlNode, appInfo, ContentType.PanoramaHotspot);
                    break;

                default:
                    config = null;
                    break;
            }

            // The return value only signals success; callers check it before adding config to a
            // manifest or to a child list.
            return config != null;
        }


        /// <summary>
        /// Builds one content config from an element. The steps are: apply overrides to the node's
        /// attributes, read the common attributes, return null when the node is disabled or the
        /// platform is not handled, build the type-specific config, then collect load instructions
        /// and nested child content configs. defaultType is used only when there is no non-empty
        /// ContentType attribute.
        /// </summary>
        private static IContentConfig ContentConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo, ContentType defaultType = ContentType.Unknown)
        {
            ContentConfig retVal = null;

            //Trim these out so we can set them once at the end
            string name          = null;
            string url           = null;
            // For example an AssetBundleContentConfig element with no ContentType attribute keeps
            // AssetBundle here, while one with ContentType="obj" is built as an Obj config despite
            // its element name.
            ContentType type     = defaultType;

            //Check for overrides, whether this is enabled or not, and store them for later
            CheckAndApplyOverrides(xmlNode, appInfo);
            
            // Level and Enable are nullable so that a missing or non-numeric attribute can be told
            // apart from an explicit 0.
            int? level           = null;
            int? enable          = null;

            //First copy the known config attributes
            XmlAttributeCollection cfgAttributes = xmlNode.Attributes;
            // Missing attributes come back as empty strings, not null, so a config without a Path
            // gets an empty url.
            name         = GetNamedAttributeValue(cfgAttributes, "Name");
            url          = GetNamedAttributeValue(cfgAttributes, "Path");

#region Platform
            ContentPlatform? platform = null;
            
            string valStr = GetNamedAttributeValue(cfgAttributes, "Platform");
            if(!string.IsNullOrEmpty(valStr))
            {
                // A Platform attribute that maps to nothing still gives a value,
                // ContentPlatform.Unknown, and that value is then checked against appInfo below.
                platform = ContentPlatformFromString_V0(valStr);
            }
#endregion
            
#region Content Type
            valStr = GetNamedAttributeValue(cfgAttributes, "ContentType");
            if(!string.IsNullOrEmpty(valStr))
            {
                type = ContentTypeFromString_V0(valStr);
            }
#endregion
            
#region Level
            valStr = GetNamedAttributeValue(cfgAttributes, "Level");
            if (!string.IsNullOrEmpty(valStr))
            {
                int intVal;
                if (StringConverter.TryImportInt(valStr, out intVal))
                { level = intVal; }
            }
#endregion
            
#region Enable
            valStr = GetNamedAttributeValue(cfgAttributes, "Enable");
            if (!string.IsNullOrEmpty(valStr))
            {
                int intVal;
                if (StringConverter.TryImportInt(valStr, out intVal))
                { enable = intVal; }
            }
#endregion

#region Check if disabled and return early
            // Only an explicit integer 0 disables the node; a missing Enable, or one that
            // TryImportInt rejects, leaves the node enabled. Skipping here also drops all of its
            // nested children.
            if (enable.HasValue && enable.Value == 0)
            {
                Debug.Log("ARPManifestParser.SkippingNode: " + name + " 'Enable'");
                return null;
            }

            // A node without a Platform attribute passes this filter; only a named platform that
            // appInfo reports it cannot handle is skipped.
            if(platform.HasValue && !appInfo.CanHandlePlatform(platform.Value))
            {
                Debug.Log("ARPManifestParser.SkippingNode: " + name + " 'Platform': " + platform.Value);
                return null;
            }
#endregion

#region Type-Specific
            // Each case builds the concrete config class for the type, sets the name, url and
            // optional level, then reads that type's own attributes or children; after the switch,
            // retVal holds the new config.
            switch(type)
            {
                case ContentType.AssetBundle:
                    {
                        ContentConfig_AssetBundle cfg = new ContentConfig_AssetBundle();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        retVal = cfg;
                        break;
                    }

                case ContentType.Collada:
                    {
                        ContentConfig_Collada cfg = new ContentConfig_Collada();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }
                        
                        retVal = cfg;
                        break;
                    }

                case ContentType.Obj:
                    {
                        ContentConfig_Obj cfg = new ContentConfig_Obj();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        // Each FindAndApplyAttributeForVariable call runs its setter only when the
                        // attribute exists and converts, so missing attributes keep the Obj
                        // config's own defaults.
                        XmlAttributeCollection objCfgAttrib = xmlNode.Attributes;
                        FindAndApplyAttributeForVariable<bool>(objCfgAttrib, "LHS", (bool o) => { cfg.LHS = o; });
                        FindAndApplyAttributeForVariable<int>(objCfgAttrib, "LinesPerFrame", (int o) => { cfg.LinesPerFrame = o; });
                        FindAndApplyAttributeForVariable<int>(objCfgAttrib, "MaxFrames", (int o) => { cfg.MaxFrames = o; });
                        FindAndApplyAttributeForVariable<int>(objCfgAttrib, "FallbackIllum", (int o) => { cfg.FallbackIllum = o; });
                        FindAndApplyAttributeForVariable<int>(objCfgAttrib, "ForceIllum", (int o) => { cfg.ForceIllum = o; });
                        
                        // Only TransformConfig children are read here; if several are present, the
                        // last enabled one wins. Other children are handled by the general child
                        // loop after the switch.
                        XmlNodeList childNodes = xmlNode.ChildNodes;
                        for(int i = 0; i < childNodes.Count; i++)
                        {
                            XmlNode cnode = childNodes[i];

                            switch(cnode.Name)
                            {
                                case "TransformConfig":
                                    {
                                        ITransformConfig transCfg = TransformConfigFromNode_V0(cnode, appInfo);
                                        if (transCfg != null)
                                        { cfg.TransformConfig = transCfg; }
                                        break;
                                    }
                            }
                        }

                        retVal = cfg;
                        break;
                    }

                case ContentType.QCARDataset:
                    {
                        ContentConfig_QCARDataset cfg = new ContentConfig_QCARDataset();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        // Every enabled MarkerConfig child is added, so a dataset can hold several
                        // markers, in document order.
                        XmlNodeList childNodes = xmlNode.ChildNodes;
                        for (int i = 0; i < childNodes.Count; i++)
                        {
                            XmlNode cnode = childNodes[i];

                            switch (cnode.Name)
                            {
                                case "MarkerConfig":
                                {
                                    IMarkerConfig markerCfg = MarkerConfigFromNode_V0(cnode, appInfo);
                                    if (markerCfg != null)
                                    { cfg.AddMarkerConfig(markerCfg); }
                                    break;
                                }
                            }
                        }
                        
                        retVal = cfg;
                        break;
                    }

                case ContentType.Texture:
                    {
                        ContentConfig_Texture cfg = new ContentConfig_Texture();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        // ThreeD is optional; a missing or unconvertible value leaves the
                        // texture's default.
                        XmlAttributeCollection texCfgAttrib = xmlNode.Attributes;
                        FindAndApplyAttributeForVariable<bool>(texCfgAttrib, "ThreeD", (bool o) => { cfg.ThreeD = o; });
                        
                        // All recognised component children are built, but only plane meshes,
                        // transforms and materials are kept; any other component kind, such as a
                        // CameraConfig under a texture, is built and then dropped.
                        IComponentConfig[] comCfgs = ComponentConfigsFromChildren_V0(xmlNode, appInfo);
                        if (comCfgs.Length > 0)
                        {
                            List<IPlaneMeshConfig> planeCfgs = new List<IPlaneMeshConfig>();
                            for (int i = 0; i < comCfgs.Length; i++)
                            {
                                IComponentConfig comCfg = comCfgs[i];
                                if (comCfg is IPlaneMeshConfig)
                                { planeCfgs.Add((IPlaneMeshConfig)comCfg); }
                                else if (comCfg is ITransformConfig)
                                { cfg.TransformConfig = (ITransformConfig)comCfg; }
                                else if (comCfg is IMaterialConfig)
                                { cfg.MaterialConfig = (IMaterialConfig)comCfg; }
                            }
                            // PlaneConfigs is assigned only when at least one component was built;
                            // with no component children it keeps the config's default value, and
                            // with components but no plane meshes it becomes an empty array.
                            cfg.PlaneConfigs = planeCfgs.ToArray();
                        }

                        retVal = cfg;
                        break;
                    }

                case ContentType.Video:
                    {
                        ContentConfig_Video cfg = new ContentConfig_Video();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        XmlAttributeCollection vidCfgAttrib = xmlNode.Attributes;
                        string valueStr = GetNamedAttributeValue(vidCfgAttrib, "ThreeD");
                        bool valBool;
                        // The empty-string check avoids calling the converter for missing
                        // attributes; a value TryImportBool rejects leaves ThreeDVideo and Loop at
                        // their defaults.
                        if(!string.IsNullOrEmpty(valueStr) && StringConverter.TryImportBool(valueStr, out valBool))
                        { cfg.ThreeDVideo = valBool; }

                        valueStr = GetNamedAttributeValue(vidCfgAttrib, "Loop");
                        if(!string.IsNullOrEmpty(valueStr) && StringConverter.TryImportBool(valueStr, out valBool))
                        { cfg.Loop = valBool; }

                        //Key Frame Texture
                        valueStr = GetNamedAttributeValue(vidCfgAttrib, "KeyFrameTex");
                        // Any non-empty KeyFrameTex both stores the path and turns
                        // ApplyKeyFrameTex on; without the attribute, the flag is left at its
                        // default.
                        if(!string.IsNullOrEmpty(valueStr))
                        {
                            cfg.ApplyKeyFrameTex = true;
                            cfg.KeyFrameTexPath = valueStr;
                        }
                        
                        XmlNodeList childNodes = xmlNode.ChildNodes;
                        for(int i = 0; i < childNodes.Count; i++)
                        {
                            XmlNode cnode = childNodes[i];
                            
                            switch(cnode.Name)
                            {
                                case "MaterialConfig":
                                    {
                                        IMaterialConfig matCfg = MaterialConfigFromNode_V0(cnode, appInfo);
                                        if(matCfg != null)
                                        { cfg.AddMaterialConfig(matCfg); }
                                        break;
                                    }
                            }
                        }
                        
                        retVal = cfg;
                        break;
                    }

                case ContentType.WebPage:
                    {
                        ContentConfig_WebPage cfg = new ContentConfig_WebPage();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        retVal = cfg;
                        break;
                    }

                case ContentType.Audio:
                    {
                        // Audio starts from a plain ContentConfig carrying the name, url and
                        // level, and ContentConfig_Audio.CreateFromXML builds the audio config
                        // from it and the element.
                        ContentConfig cfg = new ContentConfig(name, url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        // Read() moves the node reader onto the element so CreateFromXML sees its
                        // attributes, and the reader is closed once the config has been created.
                        XmlReader xmlReader = new XmlNodeReader(xmlNode);
                        xmlReader.Read();
                        retVal = ContentConfig_Audio.CreateFromXML(xmlReader, cfg);
                        xmlReader.Close();
                        break;
                    }

                case ContentType.ChannelUI:
                    {
                        ContentConfig_ChannelUI cfg = new ContentConfig_ChannelUI();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }
                        
                        retVal = cfg;
                        break;
                    }

                case ContentType.SceneUI:
                    {
                        ContentConfig_SceneUI cfg = new ContentConfig_SceneUI();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        // Exclusive is read through the node overload of GetNamedAttributeValue,
                        // which reaches the same attribute collection as the other lookups.
                        string valueStr = GetNamedAttributeValue(xmlNode, "Exclusive");
                        bool valBool;
                        if(!string.IsNullOrEmpty(valueStr) && StringConverter.TryImportBool(valueStr, out valBool))
                        { cfg.IsExclusive = valBool; }
                        
                        retVal = cfg;
                        break;
                    }

                case ContentType.Panorama:
                    {
                        ContentConfig_Pano cfg = new ContentConfig_Pano();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        XmlAttributeCollection panoAttribs = xmlNode.Attributes;
                        // PrimaryTex is copied as is, so a missing attribute sets PrimaryTexUrl to
                        // an empty string, not null.
                        cfg.PrimaryTexUrl = GetNamedAttributeValue(panoAttribs, "PrimaryTex");

                        string valueStr = GetNamedAttributeValue(panoAttribs, "Radius");
                        float valFloat;
                        // The invariant culture makes "1.5" parse the same way on every device
                        // locale; with a comma-decimal culture, a culture-sensitive parse would
                        // misread it.
                        if (!string.IsNullOrEmpty(valueStr) && float.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out valFloat))
                        { cfg.Radius = valFloat; }

                        valueStr = GetNamedAttributeValue(panoAttribs, "HorizontalDegrees");
                        if (!string.IsNullOrEmpty(valueStr) && float.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out valFloat))
                        {
                            cfg.HorizontalDegrees = valFloat;
                        }
                        
                        valueStr = GetNamedAttributeValue(panoAttribs, "ImageNorthBearing");
                        if ( !string.IsNullOrEmpty(valueStr) && float.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out valFloat))
                        {
                            cfg.ImageNorthBearing = valFloat;
                        }

                        valueStr = GetNamedAttributeValue(panoAttribs, "VerticalRatio");
                        if ( !string.IsNullOrEmpty(valueStr) && float.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out valFloat))
                        {
                            cfg.VerticalRatio = valFloat;
                        }

                        valueStr = GetNamedAttributeValue(panoAttribs, "UseCompass");
                        bool valBool;
                        if ( !string.IsNullOrEmpty(valueStr) &&
                           StringConverter.TryImportBool(valueStr, out valBool) )
                        {
                            cfg.UseCompass = valBool;
                        }

                        // TryImportEnum is called with true as its second argument, and a value it
                        // rejects leaves the panorama type unchanged.
                        valueStr = GetNamedAttributeValue(panoAttribs, "PanoType");
                        PanoType panoType;
                        if(!string.IsNullOrEmpty(valueStr) &&
                           StringConverter.TryImportEnum(valueStr, true, out panoType))
                        {
                            cfg.PanoType = panoType;
                        }
                        
                        valueStr = GetNamedAttributeValue(panoAttribs, "ClampMovement");
                        if(!string.IsNullOrEmpty(valueStr) &&
                           StringConverter.TryImportBool(valueStr, out valBool))
                        {
                            cfg.ClampMovement = valBool;
                        }
                        
                        valueStr = GetNamedAttributeValue(panoAttribs, "AutoPlay");
                        if(!string.IsNullOrEmpty(valueStr) &&
                           StringConverter.TryImportBool(valueStr, out valBool))
                        {
                            cfg.AutoPlay = valBool;
                        }
                        
                        valueStr = GetNamedAttributeValue(panoAttribs, "ImagePivot");
                        if (!string.IsNullOrEmpty(valueStr) && float.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out valFloat))
                        {
                            cfg.ImagePivot = valFloat;
                        }

                        retVal = cfg;
                        break;
                    }

                case ContentType.PanoramaHotspot:
                    {
                        ContentConfig_PanoHotspot cfg = new ContentConfig_PanoHotspot();
                        cfg.SetName(name);
                        cfg.SetUrl(url);
                        if(level.HasValue)
                        { cfg.SetContentLevel(level.Value); }

                        XmlAttributeCollection attribs = xmlNode.Attributes;
                        // Width, Height and Depth are floats, while UVCoord and Pivot are Vector2
                        // values, converted through StringConverter.TryImportObject; each setter
                        // runs only when its attribute is present and converts.
                        FindAndApplyAttributeForVariable<float>(attribs, "Width", (float o) => { cfg.Width = o; });
                        FindAndApplyAttributeForVariable<float>(attribs, "Height", (float o) => { cfg.Height = o; });
                        FindAndApplyAttributeForVariable<Vector2>(attribs, "UVCoord", (Vector2 o) => { cfg.UVCoord = o; });
                        FindAndApplyAttributeForVariable<float>(attribs, "Depth", (float o) => { cfg.Depth = o; });
                        FindAndApplyAttributeForVariable<Vector2>(attribs, "Pivot", (Vector2 o) => { cfg.Pivot = o; });

                        retVal = cfg;
                        break;
                    }
                    
                // Unknown and any other type without its own case becomes a plain ContentConfig
                // with only name, url and level.
                default:
                    {
                        ContentConfig cfg = new ContentConfig(name, url);
                        if (level.HasValue)
                        { cfg.SetContentLevel(level.Value); }
                        
                        retVal = cfg;
                        break;
                    }
            }
#endregion

            // A node without a Platform attribute is recorded as Android; a node that had one,
            // even one mapped to Unknown, keeps that value because it passed the appInfo filter
            // above.
            retVal.SetPlatform(platform.HasValue ? platform.Value : ContentPlatform.Android);

            // This second pass over the children handles what is common to all types: load
            // instructions and nested content configs. Children already consumed by the type
            // cases, such as TransformConfig or MarkerConfig, reach the default branch, build
            // nothing and are ignored.
            XmlNodeList childNodeList = xmlNode.ChildNodes;
            List<IContentConfig> childConfigs = null;
            for(int i = 0; i < childNodeList.Count; i++)
            {
                XmlNode currNode = childNodeList[i];

                switch(currNode.Name)
                {
                    case "LoadInstructionsConfig":
                        {
                            IContentConfigLoadInstructions loadInstr = LoadInstructionsFromNode_V0(currNode, appInfo);
                            // If there are several LoadInstructionsConfig children, each enabled
                            // one replaces the previous, so the last one wins.
                            if (loadInstr != null)
                            { retVal.SetInstructions(loadInstr); }
                            break;
                        }

                    default:
                        {
                            IContentConfig newChildConfig;
                            // Nested content elements are parsed recursively with the same rules,
                            // so a child can itself have children, and disabled or unsupported
                            // children are skipped without affecting the parent.
                            if(AttemptToGenerateContentConfigFromNode_V0(currNode, appInfo, out newChildConfig))
                            {
                                if(childConfigs == null)
                                { childConfigs = new List<IContentConfig>() { newChildConfig }; }
                                else
                                { childConfigs.Add(newChildConfig); }
                            }
                            break;
                        }
                }
            }

            // The list is created lazily, so SetChildConfigs is called only when at least one
            // child config was built.
            if (childConfigs != null)
            { retVal.SetChildConfigs(childConfigs.ToArray()); }

            return retVal;
        }


        /// <summary>
        /// Builds a view config from a ViewConfig element. Attribute names are matched without
        /// regard to case here, unlike the other builders, and overrides are applied first. An
        /// Enable of 0 or a view type other than StandardCamera and Vuforia returns null.
        /// </summary>
        private static IViewConfig ViewConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            IViewConfig retVal = null;

            CheckAndApplyOverrides(xmlNode, appInfo);

            //Trim these out so we can set them once at the end
            string name = null;
            ViewType type = ViewType.Unknown;
            int? enable = null;

            XmlAttributeCollection xmlAttributes = xmlNode.Attributes;
            // Loops over every attribute rather than looking up by name, so "Name", "name" and
            // "NAME" are all accepted; if several spellings appear, the last one wins.
            for (int i = 0; i < xmlNode.Attributes.Count; i++)
            {
                XmlNode currNode = xmlNode.Attributes.Item(i);

                switch (currNode.Name.ToLower())
                {
                    case "name":
                        name = currNode.Value;
                        break;

                    case "viewtype":
                        type = ViewTypeFromString_V0(currNode.Value);
                        break;

                    case "enable":
                        {
                            if (!string.IsNullOrEmpty(currNode.Value))
                            {
                                Int32 o;
                                if (StringConverter.TryImportInt(currNode.Value, out o))
                                { enable = o; }
                            }
                            break;
                        }
                }
            }

            //Don't return anything for this view, if it has been disabled
            if (enable.HasValue && enable.Value == 0)
            {
                Debug.Log("ARPManifestParser.SkippingView: " + name + " 'Enable'");
                return null;
            }

            // ViewType.Unknown and any type without a case leave retVal null, and
            // ManifestFromText_V0 then adds nothing.
            switch (type)
            {
                case ViewType.StandardCamera:
                    {
                        ViewConfig_StandardCamera cfg = new ViewConfig_StandardCamera();
                        cfg.Name = name;

                        bool hasCustomCamera;
                        // The attribute is inverted: HasCustomCamera="true" means no camera is
                        // generated, while a missing or unconvertible value means one is.
                        if (FindAndConvertNamedAttributeValue<bool>(xmlAttributes, "HasCustomCamera", out hasCustomCamera))
                        { cfg.ShouldGenerateCamera = !hasCustomCamera; }
                        else
                        { cfg.ShouldGenerateCamera = true; }

                        // With applyLogicIfFail false the setter runs only on success; the
                        // explicit false assignment then covers a missing or unconvertible value,
                        // so CanReuseViewer is always set.
                        if(!FindAndApplyAttributeForVariable<bool>(xmlAttributes, "CanReuseViewer", (bool o) => { cfg.CanReuseViewer = o; }, false))
                        { cfg.CanReuseViewer = false; }

                        //Only parse these if we should generate a camera
                        if (cfg.ShouldGenerateCamera)
                        {
                            // Component children are built only when a camera will be generated;
                            // with a custom camera they are not parsed at all, including their
                            // overrides.
                            IComponentConfig[] comCfgs = ComponentConfigsFromChildren_V0(xmlNode, appInfo);
                            foreach (IComponentConfig comCfg in comCfgs)
                            { cfg.AddConfig(comCfg); }
                        }

                        FindAndApplyAttributeForVariable<bool>(xmlAttributes, "SupportsInput", (bool o) => { cfg.SupportsInput = o; });

                        retVal = cfg;
                        break;
                    }

                case ViewType.Vuforia:
                    {
                        XmlNodeList childNodes = xmlNode.ChildNodes;
                        
                        ViewConfig_Vuforia cfg = new ViewConfig_Vuforia();
                        cfg.Name = name;

                        FindAndApplyAttributeForVariable<bool>(xmlAttributes, "SupportsInput", (bool o) => { cfg.SupportsInput = o; });

                        // Only ContentConfig children of a Vuforia view are looked at, and only
                        // two content types are used: QCAR datasets are added as tracker configs,
                        // and a web page becomes the single overlay, with a later one replacing an
                        // earlier one.
                        for (int i = 0; i < childNodes.Count; i++)
                        {
                            XmlNode currNode = childNodes[i];

                            switch (currNode.Name)
                            {
                                case "ContentConfig":
                                    {
                                        // The type is read from the child's raw attributes before
                                        // ContentConfigFromNode_V0 applies that child's overrides,
                                        // so an override that changes ContentType does not change
                                        // which branch is chosen here.
                                        ContentType contType = ContentTypeFromString_V0(GetNamedAttributeValue(currNode, "ContentType"));
                                        if (contType == ContentType.QCARDataset)
                                        {
                                            IContentConfig_QCARDataset newCfg = ContentConfigFromNode_V0(currNode, appInfo) as IContentConfig_QCARDataset;
                                            if (newCfg != null)
                                            { cfg.AddConfig(newCfg); }
                                        }
                                        else if (contType == ContentType.WebPage)
                                        {
                                            IContentConfig_WebPage newOverlayCfg = ContentConfigFromNode_V0(currNode, appInfo) as IContentConfig_WebPage;
                                            if (newOverlayCfg != null)
                                            { cfg.SetOverlayConfig(newOverlayCfg); }
                                        }
                                        break;
                                    }
                            }
                        }

                        retVal = cfg;
                        break;
                    }
            }

            return retVal;
        }

        /// <summary>
        /// Builds load instructions from a LoadInstructionsConfig element: name check, overrides,
        /// Enable check, then AutoLoad, ActivateAfterLoad and MaxNum. Attributes that are missing
        /// or fail conversion keep the defaults of ContentConfigLoadInstructions.
        /// </summary>
        private static IContentConfigLoadInstructions LoadInstructionsFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            if(xmlNode.Name != "LoadInstructionsConfig")
            {
                Debug.Log("Load instructions cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);

            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            // Only a result of 0 from StringConverter.GetInt disables the node; a missing Enable
            // reaches GetInt as an empty string, with 1 as its second argument. The same check
            // appears in every component builder below.
            if(StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            XmlAttributeCollection attribs = xmlNode.Attributes;

            ContentConfigLoadInstructions cfg = new ContentConfigLoadInstructions();

            FindAndApplyAttributeForVariable<bool>(attribs, "AutoLoad", (bool o) => { cfg.AutoLoad = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "ActivateAfterLoad", (bool o) => { cfg.ActivateAfterLoad = o; });

            FindAndApplyAttributeForVariable<int>(attribs, "MaxNum", (int o) => { cfg.MaxNum = o; });

            return cfg;
        }


        /// <summary>
        /// Builds a component config for each child element that ComponentConfigFromNode_V0
        /// recognises and that is enabled. Returns an empty array, never null, so callers can test
        /// Length or loop without a null check.
        /// </summary>
        private static IComponentConfig[] ComponentConfigsFromChildren_V0(XmlNode xmlParentNode, IARPAppInfo appInfo)
        {
            XmlNodeList childNodeList = xmlParentNode.ChildNodes;
            if(childNodeList.Count > 0)
            {
                // The capacity is the child count, an upper bound, since unknown or disabled
                // children add nothing.
                List<IComponentConfig> comCfgs = new List<IComponentConfig>(childNodeList.Count);
                for(int i = 0; i < childNodeList.Count; i++)
                {
                    XmlNode node = childNodeList[i];

                    IComponentConfig comCfg = ComponentConfigFromNode_V0(node, appInfo);
                    if(comCfg != null)
                    { comCfgs.Add(comCfg); }
                }

                return comCfgs.ToArray();
            }

            return new IComponentConfig[0];
        }


        /// <summary>
        /// Dispatches purely on the element name, which is case-sensitive. Each target builder
        /// checks the name again, which matters only when a builder is called directly with another
        /// node, as in the child loops above.
        /// </summary>
        private static IComponentConfig ComponentConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            switch(xmlNode.Name)
            {
                case "TransformConfig":
                    return TransformConfigFromNode_V0(xmlNode, appInfo);

                case "CameraConfig":
                    return CameraConfigFromNode_V0(xmlNode, appInfo);

                case "CameraControlsConfig":
                    return CameraControlsConfigFromNode_V0(xmlNode, appInfo);

                case "GyroConfig":
                    return GyroConfigFromNode_V0(xmlNode, appInfo);

                case "CompassConfig":
                    return CompassConfigFromNode_V0(xmlNode, appInfo);

                case "GyroCompassConfig":
                    return GyroCompassConfigFromNode_V0(xmlNode, appInfo);

                case "WebCamConfig":
                    return WebCamConfigFromNode_V0(xmlNode, appInfo);

                case "MarkerConfig":
                    return MarkerConfigFromNode_V0(xmlNode, appInfo);

                case "MaterialConfig":
                    return MaterialConfigFromNode_V0(xmlNode, appInfo);

                case "PlaneMeshConfig":
                    return PlaneMeshConfigFromNode_V0(xmlNode, appInfo);
            }

            // Unknown element names, comments and content elements return null, and
            // ComponentConfigsFromChildren_V0 drops them.
            return null;
        }


        /// <summary>
        /// Builds a camera component. After the name check, overrides and Enable check, each
        /// optional attribute is converted and applied on its own, so a bad value in one, for
        /// example FOV="wide", leaves only that field at its default.
        /// </summary>
        private static ICameraConfig CameraConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;

            if (xmlNode.Name != "CameraConfig")
            {
                Debug.Log("Camera config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            // Overrides must run before the Enable lookup so that an override can switch a camera
            // on or off for particular app versions or platforms.
            CheckAndApplyOverrides(xmlNode, appInfo);


            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if (StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }

            attribs = xmlNode.Attributes;

            CameraConfig cfg = new CameraConfig();

            FindAndApplyAttributeForVariable<float>(attribs, "Depth", (float o) => { cfg.Depth = o; });
            
            FindAndApplyAttributeForVariable<float>(attribs, "FOV", (float o) => { cfg.FOV = o; });
            
            FindAndApplyAttributeForVariable<float>(attribs, "NearClip", (float o) => { cfg.NearClip = o; });
            
            FindAndApplyAttributeForVariable<float>(attribs, "FarClip", (float o) => { cfg.FarClip = o; });
            
            FindAndApplyAttributeForVariable<bool>(attribs, "IsOrth", (bool o) => { cfg.Orthographic = o; });
            
            FindAndApplyAttributeForVariable<float>(attribs, "OrthSize", (float o) => { cfg.OrthographicSize = o; });
            
            // BGColor goes through StringConverter.TryImportObject<Color>, so its accepted text
            // format is whatever that converter supports.
            FindAndApplyAttributeForVariable<Color>(attribs, "BGColor", (Color o) => { cfg.BgColor = o; });
            
            FindAndApplyAttributeForVariable<bool>(attribs, "AudioListener", (bool o) => { cfg.AudioListener = o; });

            return cfg;
        }


        /// <summary>
        /// Builds a plane mesh: grid size, dimensions, pivot and collider flag from attributes,
        /// plus an optional transform and material from child elements.
        /// </summary>
        private static IPlaneMeshConfig PlaneMeshConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;
            PlaneMeshConfig cfg;

            if (xmlNode.Name != "PlaneMeshConfig")
            {
                Debug.Log("PlaneMesh config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }
            
            CheckAndApplyOverrides(xmlNode, appInfo);


            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if(StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            attribs = xmlNode.Attributes;

            cfg = new PlaneMeshConfig();


            // The string specialisation in FindAndConvertNamedAttributeValue copies the text as
            // is, so Name skips the converter; an empty Name counts as missing and leaves cfg.Name
            // untouched.
            FindAndApplyAttributeForVariable<string>(attribs, "Name", (string o) => { cfg.Name = o; });

            FindAndApplyAttributeForVariable<int>(attribs, "Rows", (int o) => { cfg.Rows = o; });
            
            FindAndApplyAttributeForVariable<int>(attribs, "Cols", (int o) => { cfg.Cols = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "AspectRatio", (float o) => { cfg.AspectRatio = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "Height", (float o) => { cfg.Height = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "Width", (float o) => { cfg.Width = o; });

            FindAndApplyAttributeForVariable<Vector2>(attribs, "Pivot", (Vector2 o) => { cfg.Pivot = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "HasCollider", (bool o) => { cfg.HasCollider = o; });



            // If several TransformConfig or MaterialConfig children are present, the last enabled
            // one of each kind wins; disabled ones return null and do not clear an earlier value.
            XmlNodeList childNodes = xmlNode.ChildNodes;
            for(int i = 0; i < childNodes.Count; i++)
            {
                XmlNode cnode = childNodes[i];

                switch (cnode.Name)
                {
                    case "TransformConfig":
                    {
                        ITransformConfig transCfg = TransformConfigFromNode_V0(cnode, appInfo);
                        if (transCfg != null)
                        { cfg.TransformConfig = transCfg; }
                        break;
                    }

                    case "MaterialConfig":
                    {
                        IMaterialConfig matCfg = MaterialConfigFromNode_V0(cnode, appInfo);
                        if (matCfg != null)
                        { cfg.MaterialConfig = matCfg; }
                        break;
                    }
                }
            }

            return cfg;
        }
        

        /// <summary>
        /// Builds camera-control settings. DefaultControlMode is converted as an enum through
        /// StringConverter, and each rate and angle limit is applied only when present and
        /// parsable.
        /// </summary>
        private static ICameraControlsConfig CameraControlsConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;

            if (xmlNode.Name != "CameraControlsConfig")
            {
                Debug.Log("CameraControls config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);


            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if (StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            attribs = xmlNode.Attributes;

            CameraControlsConfig cfg = new CameraControlsConfig();


            FindAndApplyAttributeForVariable<CameraControlMode>(attribs, "DefaultControlMode", (CameraControlMode o) => { cfg.DefaultControlMode = o; });
            
            FindAndApplyAttributeForVariable<float>(attribs, "ManualRotationPanRateX", (float o) => { cfg.ManualRotationPanRateX = o; });
            
            FindAndApplyAttributeForVariable<float>(attribs, "ManualRotationPanRateY", (float o) => { cfg.ManualRotationPanRateY = o; });
            
            FindAndApplyAttributeForVariable<float>(attribs, "ManualRotationMinYAngle", (float o) => { cfg.ManualRotationMinYAngle = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "ManualRotationMaxYAngle", (float o) => { cfg.ManualRotationMaxYAngle = o; });
            
            FindAndApplyAttributeForVariable<float>(attribs, "ManualRotationInertiaRate", (float o) => { cfg.ManualRotationInertiaRate = o; });
            
            return cfg;
        }


        /// <summary>
        /// Builds a transform from Position, Rotation and Scale. A missing attribute leaves
        /// TransformConfig's default for that part, so a node with only Position keeps the default
        /// rotation and scale.
        /// </summary>
        private static ITransformConfig TransformConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;

            if (xmlNode.Name != "TransformConfig")
            {
                Debug.Log("Transform config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);


            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if (StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            attribs = xmlNode.Attributes;

            TransformConfig cfg = new TransformConfig();


            FindAndApplyAttributeForVariable<Vector3>(attribs, "Position", (Vector3 o) => { cfg.Position = o; });

            // Rotation is converted as a Quaternion through StringConverter, so the text must use
            // that converter's quaternion format.
            FindAndApplyAttributeForVariable<Quaternion>(attribs, "Rotation", (Quaternion o) => { cfg.Rotation = o; });

            FindAndApplyAttributeForVariable<Vector3>(attribs, "Scale", (Vector3 o) => { cfg.Scale = o; });

            return cfg;
        }


        /// <summary>
        /// Builds a gyro component from its boolean flags and Rate, with the usual name, override
        /// and Enable handling first.
        /// </summary>
        private static IGyroConfig GyroConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;

            if (xmlNode.Name != "GyroConfig")
            {
                Debug.Log("Gyro config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);


            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if (StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            attribs = xmlNode.Attributes;

            GyroConfig cfg = new GyroConfig();


            FindAndApplyAttributeForVariable<bool>(attribs, "WorldRotation", (bool o) => { cfg.WorldRotation = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "BearingOnly", (bool o) => { cfg.BearingOnly = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "Rate", (float o) => { cfg.Rate = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "RateIsDegrees", (bool o) => { cfg.RateIsDegrees = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "RespectInitialRotation", (bool o) => { cfg.RespectInitialRotation = o; });

            return cfg;
        }

        /// <summary>
        /// Builds a compass component from its rotation axis, heading and gravity flags and its
        /// timing values.
        /// </summary>
        private static ICompassConfig CompassConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;

            if(xmlNode.Name != "CompassConfig")
            {
                Debug.Log("Gyro config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);


            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if(StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            attribs = xmlNode.Attributes;

            CompassConfig cfg = new CompassConfig();


            FindAndApplyAttributeForVariable<Vector3>(attribs, "RotationAxis", (Vector3 o) => { cfg.RotationAxis = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "UseTrueHeading", (bool o) => { cfg.UseTrueHeading = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "UseMagneticHeading", (bool o) => { cfg.UseMagneticHeading = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "UseGravityVector", (bool o) => { cfg.UseGravityVector = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "UpdateStep", (float o) => { cfg.UpdateStep = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "Rate", (float o) => { cfg.Rate = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "OffsetJumpAngle", (float o) => { cfg.OffsetJumpAngle = o; });

            return cfg;
        }
        
        
        /// <summary>
        /// Builds the combined gyro-compass component from its idle-wait flag, offset timing and
        /// angle thresholds.
        /// </summary>
        private static IGyroCompassConfig GyroCompassConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;

            if(xmlNode.Name != "GyroCompassConfig")
            {
                Debug.Log("Gyro config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);

            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if(StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }

            attribs = xmlNode.Attributes;

            GyroCompassConfig cfg = new GyroCompassConfig();

            
            FindAndApplyAttributeForVariable<bool>(attribs, "WaitForIdle", (bool o) => { cfg.WaitForIdle = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "CalculateOffsetDuration", (float o) => { cfg.CalculateOffsetDuration = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "OffsetRate", (float o) => { cfg.OffsetRate = o; });

            FindAndApplyAttributeForVariable<float>(attribs, "OffsetJumpAngle", (float o) => { cfg.OffsetJumpAngle = o; });
            
            FindAndApplyAttributeForVariable<float>(attribs, "IdleAngleThreshold", (float o) => { cfg.IdleAngleThreshold = o; });

            return cfg;
        }


        /// <summary>
        /// Builds a web-camera component from AutoEnable and the two flip flags.
        /// </summary>
        private static IWebCamConfig WebCamConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;

            if (xmlNode.Name != "WebCamConfig")
            {
                Debug.Log("WebCam config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);


            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if (StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            attribs = xmlNode.Attributes;

            WebCamConfig cfg = new WebCamConfig();

            FindAndApplyAttributeForVariable<bool>(attribs, "AutoEnable", (bool o) => { cfg.AutoEnable = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "FlipX", (bool o) => { cfg.FlipX = o; });

            FindAndApplyAttributeForVariable<bool>(attribs, "FlipY", (bool o) => { cfg.FlipY = o; });

            return cfg;
        }


        /// <summary>
        /// Builds a marker. Several attribute names differ from the property names: Name sets
        /// MarkerName, ARPName sets RelevantARPName, Replaceable sets CanBeReplacedByOtherModule
        /// and DeactivateOnLost sets DeactivateOnTrackingLost.
        /// </summary>
        private static IMarkerConfig MarkerConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;

            if (xmlNode.Name != "MarkerConfig")
            {
                Debug.Log("Marker config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);


            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if (StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            attribs = xmlNode.Attributes;

            MarkerConfig cfg = new MarkerConfig();


            FindAndApplyAttributeForVariable<string>(attribs, "Name", (string o) => { cfg.MarkerName = o; });

            FindAndApplyAttributeForVariable<string>(attribs, "DisplayName", (string o) => { cfg.DisplayName = o; });

            FindAndApplyAttributeForVariable<string>(attribs, "ARPName", (string o) => { cfg.RelevantARPName = o; });

            // Pivot and Rotation go through setter methods, not properties, and each is called
            // only when its attribute converts.
            FindAndApplyAttributeForVariable<Vector3>(attribs, "Pivot", (Vector3 o) => { cfg.SetPivotPoint(o); });

            FindAndApplyAttributeForVariable<Quaternion>(attribs, "Rotation", (Quaternion o) => { cfg.SetPivotRotation(o); });

            FindAndApplyAttributeForVariable<bool>(attribs, "DeactivateOnLost", (bool o) => { cfg.DeactivateOnTrackingLost = o; });
            
            FindAndApplyAttributeForVariable<bool>(attribs, "Replaceable", (bool o) => { cfg.CanBeReplacedByOtherModule = o; });

            return cfg;
        }


        /// <summary>
        /// Builds a material from Name, ShaderName and any number of MaterialPropertyConfig
        /// children, added in document order; disabled properties are left out.
        /// </summary>
        private static IMaterialConfig MaterialConfigFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;

            if (xmlNode.Name != "MaterialConfig")
            {
                Debug.Log("MaterialConfig config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);

            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if (StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            attribs = xmlNode.Attributes;
            
            MaterialConfig cfg = new MaterialConfig();


            FindAndApplyAttributeForVariable<string>(attribs, "Name", (string o) => { cfg.Name = o; });

            FindAndApplyAttributeForVariable<string>(attribs, "ShaderName", (string o) => { cfg.ShaderName = o; });


            XmlNodeList childNodes = xmlNode.ChildNodes;
            for(int i = 0; i < childNodes.Count; i++)
            {
                XmlNode cnode = childNodes[i];
                switch(cnode.Name)
                {
                    case "MaterialPropertyConfig":
                        {
                            IMaterialProperty matProp = MaterialPropertyFromNode_V0(cnode, appInfo);
                            if(matProp != null)
                            { cfg.AddProperty(matProp); }
                            break;
                        }
                }
            }

            return cfg;
        }

        /// <summary>
        /// Builds one material property. The Type attribute, matched case-insensitively with short
        /// aliases, decides how Value is converted; for example Type="c" with a Value the converter
        /// accepts as a Color stores it as MaterialPropertyType.Color.
        /// </summary>
        private static IMaterialProperty MaterialPropertyFromNode_V0(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection attribs;
            
            if (xmlNode.Name != "MaterialPropertyConfig")
            {
                Debug.Log("MaterialPropertyConfig config cannot be loaded from node: " + xmlNode.Name);
                return null;
            }

            CheckAndApplyOverrides(xmlNode, appInfo);


            //Verify that we're enabled
            string attribVal = GetNamedAttributeValue(xmlNode, "Enable");
            if (StringConverter.GetInt(attribVal, 1) == 0)
            { return null; }


            attribs = xmlNode.Attributes;

            MaterialProperty cfg = new MaterialProperty();


            FindAndApplyAttributeForVariable<string>(attribs, "Name", (string o) => { cfg.Name = o; });

            // With no Type attribute, SetRawData is never called and the property keeps only its
            // name; with a known Type but a Value that fails to convert, the same applies.
            string valStr = GetNamedAttributeValue(attribs, "Type");
            if (!string.IsNullOrEmpty(valStr))
            {
                valStr = valStr.ToLower();
                switch (valStr)
                {
                    case "f":
                    case "float":
                        FindAndApplyAttributeForVariable<float>(attribs, "Value", (float o) => { cfg.SetRawData(o, MaterialPropertyType.Float); });
                        break;

                    case "c":
                    case "color":
                        FindAndApplyAttributeForVariable<Color>(attribs, "Value", (Color o) => { cfg.SetRawData(o, MaterialPropertyType.Color); });
                        break;

                    case "v":
                    case "vector":
                        FindAndApplyAttributeForVariable<Vector4>(attribs, "Value", (Vector4 o) => { cfg.SetRawData(o, MaterialPropertyType.Vector); });
                        break;

                    case "tex":
                    case "texture":
                        FindAndApplyAttributeForVariable<string>(attribs, "Value", (string o) => { cfg.SetRawData(o, MaterialPropertyType.Texture2D); });
                        break;

                    case "cubemap":
                        FindAndApplyAttributeForVariable<string>(attribs, "Value", (string o) => { cfg.SetRawData(o, MaterialPropertyType.Cubemap); });
                        break;

                    // An unrecognised type, for example "int", is logged as a warning and stored
                    // as Unknown with null data, so the property is still returned.
                    default:
                        Debug.LogWarning("MaterialPropertyConfig, unknown property type: '" + valStr + "'");
                        cfg.SetRawData(null, MaterialPropertyType.Unknown);
                        break;
                }
            }

            return cfg;
        }


        //
        // Overrider utility functions
        //
        private static bool CheckAndApplyOverrides(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            // Applies the OverrideCondition children of xmlNode: each child whose conditions all
            // hold has its ContentMod attributes copied onto xmlNode's attributes. The loaded
            // document is changed in place, so a node processed twice gets the same overrides
            // again, and attribute reads by other code on the same document see the new values.
            if(xmlNode == null)
            { throw new ArgumentNullException("xmlNode", "ARPManifestParser.CheckAndApplyOverrides"); }

            if(appInfo == null)
            { throw new ArgumentNullException("appInfo", "ARPManifestParser.CheckAndApplyOverrides"); }

            if(xmlNode.HasChildNodes)
            {
                XmlNodeList childNodes = xmlNode.ChildNodes;
                for(int i = 0; i < childNodes.Count; i++)
                {
                    XmlNode cNode = childNodes.Item(i);

                    // The element name is compared in lower case, so "OverrideCondition" and
                    // "overridecondition" both count; conditions are applied in document order, so
                    // when two matching conditions set the same attribute, the later one wins.
                    if(cNode.Name.ToLower() == "overridecondition")
                    {
                        if(MeetsOverrideConditions(cNode, appInfo))
                        {
                            ApplyOverrideModifications(cNode, xmlNode.Attributes);
                        }
                    }
                }
            }

            // Always returns true; every caller ignores the result.
            return true;
        }

        /// <summary>
        /// Treats each attribute of an OverrideCondition element as one test and requires all of
        /// them to pass. An element with no attributes therefore always matches. Any attribute name
        /// outside unityversion, platform, arpversion and build makes the whole condition fail.
        /// </summary>
        private static bool MeetsOverrideConditions(XmlNode xmlNode, IARPAppInfo appInfo)
        {
            XmlAttributeCollection condAttribs = xmlNode.Attributes;
            for(int i = 0; i < condAttribs.Count; i++)
            {
                XmlNode currNode = condAttribs.Item(i);

                string compKey = currNode.Name;
                ComparisonOperator op;
                string val;
                // Each attribute value may start with an operator; for example ">=5.3" splits into
                // GreaterThanOrEqualTo and "5.3", and a bare "5.3" gives None with "5.3". The
                // boolean result is not used, because the operator and value checks below cover
                // the failure cases.
                ParseComparisonOperator(currNode.Value, out val, out op);

                switch(compKey.ToLower())
                {
#region Unity Version
                    case "unityversion":
                        {
                            // Unknown, produced by an empty value or a lone "!", fails the test,
                            // while None means a plain value and is treated as equality.
                            if(op == ComparisonOperator.Unknown)
                            { return false; }

                            if(op == ComparisonOperator.None)
                            { op = ComparisonOperator.EqualTo; }

                            MajMinBuildInfo unityVersionInfo;
                            if(!MajMinBuildInfo.TryParse(val, out unityVersionInfo))
                            { return false; }

                            // When the condition names a minor number, for example "5.3", Compare
                            // is used; when it gives only a major number, for example "5",
                            // LooseCompare is used instead.
                            if(unityVersionInfo.MinorNumber.HasValue)
                            {
                                if(!MajMinBuildInfo.Compare(appInfo.GetUnityVersion(), unityVersionInfo, op))
                                { return false; }
                            }
                            else
                            {
                                if(!MajMinBuildInfo.LooseCompare(appInfo.GetUnityVersion(), unityVersionInfo, op))
                                { return false; }
                            }
                            
                            break;
                        }
#endregion
#region Platform
                    case "platform":
                        {
                            // Only equality and inequality make sense for platforms, so any
                            // ordering operator, and Unknown, fails the condition.
                            if(op != ComparisonOperator.None && op != ComparisonOperator.EqualTo && op != ComparisonOperator.NotEqualTo)
                            { return false; }

                            ContentPlatform platform = ContentPlatformFromString_V0(val);
                            // The test fails when CanHandlePlatform disagrees with the operator.
                            // Example: an app that handles Android, with Platform="android": op
                            // None, CanHandle true, so true == false is false and the test passes.
                            // With Platform="!=android": true == true, so the condition fails.
                            if(appInfo.CanHandlePlatform(platform) == (op == ComparisonOperator.NotEqualTo))
                            { return false; }

                            break;
                        }
#endregion
#region ARP Version
                    case "arpversion":
                        {
                            if(op == ComparisonOperator.Unknown)
                            { return false; }

                            if(op == ComparisonOperator.None)
                            { op = ComparisonOperator.EqualTo; }

                            MajMinBuildInfo arpVersionInfo;
                            if(!MajMinBuildInfo.TryParse(val, out arpVersionInfo))
                            { return false; }

                            if(arpVersionInfo.MinorNumber.HasValue)
                            {
                                if(!MajMinBuildInfo.Compare(appInfo.GetPrimaryARPVersion(), arpVersionInfo, op))
                                { return false; }
                            }
                            else
                            {
                                if(!MajMinBuildInfo.LooseCompare(appInfo.GetPrimaryARPVersion(), arpVersionInfo, op))
                                { return false; }
                            }

                            break;
                        }
#endregion
#region Build Version
                    case "build":
                    {
                        // An app reporting build number -1 fails every build condition, whatever
                        // its operator.
                        if(appInfo.GetARPBuildNumber() == -1)
                        { return false; }

                        int buildNum;
                        if(!StringConverter.TryImportInt(val, out buildNum))
                        { return false; }

                        if(op == ComparisonOperator.Unknown)
                        { return false; }

                        if(op == ComparisonOperator.None)
                        { op = ComparisonOperator.EqualTo; }

                        // Both build numbers are wrapped in MajMinBuildInfo so the shared
                        // comparison logic can compare them with the parsed operator.
                        if(!MajMinBuildInfo.LooseCompare(new MajMinBuildInfo(appInfo.GetARPBuildNumber()), new MajMinBuildInfo(buildNum), op))
                        { return false; }

                        break;
                    }
#endregion
                    // Returning from inside the loop stops at the first failing test; the
                    // remaining attributes are not evaluated.
                    default:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies every attribute of each ContentMod child of a matched condition onto the target
        /// collection, overwriting existing attributes of the same name and appending new ones.
        /// Child elements of other names are ignored.
        /// </summary>
        private static void ApplyOverrideModifications(XmlNode xmlNode, XmlAttributeCollection toAttribCollection)
        {
            if(xmlNode == null)
            { throw new ArgumentNullException("xmlNode", "ARPManifestParser.ApplyOverrideModifications"); }

            if(toAttribCollection == null)
            { throw new ArgumentNullException("toAttribCollection", "ARPManifestParser.ApplyOverrideModifications"); }

            if(xmlNode.HasChildNodes)
            {
                XmlNodeList childNodes = xmlNode.ChildNodes;
                for(int i = 0; i < childNodes.Count; i++)
                {
                    XmlNode cNode = childNodes.Item(i);
                    string cNodeName = cNode.Name.ToLower();
                    // The ContentMod name is compared in lower case, so its capitalisation does
                    // not matter; the attribute names it carries are matched exactly.
                    switch(cNodeName)
                    {
                        case "contentmod":
                            {
                                XmlAttributeCollection modifiedAttribs = cNode.Attributes;
                                for (int j = 0; j < modifiedAttribs.Count; j++)
                                {
                                    XmlNode modifiedAttrib = modifiedAttribs[j];

                                    //Check if this already exists in the attributes we need to modify
                                    XmlAttribute oldAttrib = toAttribCollection[modifiedAttrib.Name];
                                    // The lookup is by exact name, so an override attribute
                                    // spelled "path" adds a new attribute next to an existing
                                    // "Path" instead of replacing it.
                                    if (oldAttrib == null)
                                    {
                                        // The new attribute must come from the same document as
                                        // the target collection, so it is created through the
                                        // condition node's owner document, which is the same
                                        // loaded manifest.
                                        XmlAttribute newAttrib = xmlNode.OwnerDocument.CreateAttribute(modifiedAttrib.Name);
                                        newAttrib.Value = modifiedAttrib.Value;
                                        toAttribCollection.Append(newAttrib);
                                    }
                                    else
                                    {
                                        oldAttrib.Value = modifiedAttrib.Value;
                                    }
                                }
                                break;
                            }

                            default:
                            {
                                break;
                            }
                    }
                }
            }
        }

        //Returns the clean value sans commparison operator
        private static bool ParseComparisonOperator(string str, out string val, out ComparisonOperator overrideOp)
        {
            // Splits an optional leading operator from a condition value. Recognised prefixes are
            // =, >, >=, <, <= and !=; a value with no prefix gives None, and a lone "!" or an
            // empty string gives Unknown. Leading spaces after the operator are trimmed, and true
            // is returned only when some value text remains.
            int charStartIndex;

            if(!string.IsNullOrEmpty(str))
            {
                // Only the first two characters are inspected; for example "=>5" becomes EqualTo
                // with value ">5".
                char compOpChar = str[0];
                switch(compOpChar)
                {
                    case '=':
                        overrideOp = ComparisonOperator.EqualTo;
                        charStartIndex = 1;
                        break;

                    case '>':
                        if(str.Length > 1 && str[1] == '=')
                        {
                            overrideOp = ComparisonOperator.GreaterThanOrEqualTo;
                            charStartIndex = 2;
                        }
                        else
                        {
                            overrideOp = ComparisonOperator.GreaterThan;
                            charStartIndex = 1;
                        }
                        break;

                    case '<':
                        if(str.Length > 1 && str[1] == '=')
                        {
                            overrideOp = ComparisonOperator.LessThanOrEqualTo;
                            charStartIndex = 2;
                        }
                        else
                        {
                            overrideOp = ComparisonOperator.LessThan;
                            charStartIndex = 1;
                        }
                        break;

                    // A "!" that is not followed by "=" cannot be used, so it is marked Unknown
                    // with index -1 and no value is extracted.
                    case '!':
                        if(str.Length > 1 && str[1] == '=')
                        {
                            overrideOp = ComparisonOperator.NotEqualTo;
                            charStartIndex = 2;
                        }
                        else
                        {
                            overrideOp = ComparisonOperator.Unknown;
                            charStartIndex = -1;
                        }
                        break;

                    default:
                        charStartIndex = 0;
                        overrideOp = ComparisonOperator.None;
                        break;
                }

                if(charStartIndex != -1)
                {
                    // Only space characters are skipped; tabs or other whitespace stay in the
                    // value. For example "<=  7" trims to "7".
                    while(charStartIndex < str.Length)
                    {
                        char aChar = str[charStartIndex];
                        if(aChar == ' ')
                        { ++charStartIndex; }
                        else
                        { break; }
                    }

                    // An operator with nothing after it, for example ">" or ">= ", leaves no
                    // value, so val is set to empty and false is returned, while the operator is
                    // still reported.
                    if(charStartIndex < str.Length)
                    {
                        val = str.Substring(charStartIndex);
                        return true;
                    }
                }

                val = string.Empty;
                return false;
            }
            else
            {
                val = string.Empty;
                overrideOp = ComparisonOperator.Unknown;
                return false;
            }
        }

        /// <summary>
        /// Null-safe lookup by node; a null node yields an empty string, the same as a missing
        /// attribute.
        /// </summary>
        private static string GetNamedAttributeValue(XmlNode inNode, string keyName, bool ignoreCase = false)
        {
            if(inNode == null)
            { return string.Empty; }

            return GetNamedAttributeValue(inNode.Attributes, keyName, ignoreCase);
        }

        /// <summary>
        /// Returns an attribute's value, or an empty string when the collection is null or empty,
        /// the key is empty, or the attribute is absent. Because missing and empty attributes look
        /// the same, callers treat an empty result as not present.
        /// </summary>
        private static string GetNamedAttributeValue(XmlAttributeCollection inAttributeCollection, string keyName, bool ignoreCase = false)
        {
            if(inAttributeCollection == null)
            { return string.Empty; }

            if(inAttributeCollection.Count == 0)
            { return string.Empty; }

            if(string.IsNullOrEmpty(keyName))
            { return string.Empty; }

            // The case-insensitive path scans the attributes in order and returns the first name
            // that matches when lower-cased, so with both "Level" and "level" present the earlier
            // one in the element wins.
            if(ignoreCase)
            {
                keyName = keyName.ToLower();
                for(int i = 0; i < inAttributeCollection.Count; i++)
                {
                    XmlNode attrib = inAttributeCollection[i];
                    if(attrib.Name.ToLower() == keyName)
                    { return attrib.Value; }
                }

                return string.Empty;
            }
            else
            {
                // GetNamedItem matches the exact qualified name, so "enable" does not find
                // "Enable".
                XmlNode fndNode = inAttributeCollection.GetNamedItem(keyName);
                if(fndNode == null)
                { return string.Empty; }

                return fndNode.Value;
            }
        }

        /// <summary>
        /// Returns true only when the attribute exists with a non-empty value, and always passes
        /// the value out, which is empty when false is returned.
        /// </summary>
        private static bool FindAndAssignNamedAttributeValue(XmlAttributeCollection inAttributeCollection, string keyName, out string fndVal, bool ignoreCase = false)
        {
            fndVal = GetNamedAttributeValue(inAttributeCollection, keyName, ignoreCase);
            return !string.IsNullOrEmpty(fndVal);
        }

        /// <summary>
        /// Looks up an attribute and converts it to T. An empty or missing attribute returns false
        /// with default(T). Strings are returned as is, because a string needs no conversion. Every
        /// other type goes through StringConverter.TryImportObject, whose result and output value
        /// are passed straight back.
        /// </summary>
        private static bool FindAndConvertNamedAttributeValue<T>(XmlAttributeCollection inAttributeCollection, string keyName, out T fndVal, bool ignoreCase = false)
        {
            string valStr = GetNamedAttributeValue(inAttributeCollection, keyName, ignoreCase);
            if(string.IsNullOrEmpty(valStr))
            {
                fndVal = default(T);
                return false;
            }

            // The object cast lets the string be returned through the generic T without a
            // conversion call.
            if(typeof(T) == typeof(string))
            {
                fndVal = (T)(object)valStr;
                return true;
            }

            return StringConverter.TryImportObject<T>(valStr, out fndVal);
        }

        /// <summary>
        /// Finds, converts and applies an attribute through applyCB. The setter runs on success, or
        /// on failure when applyLogicIfFail is set, in which case it receives whatever fndVal held
        /// after the failed lookup: default(T) when the attribute was empty. The return value
        /// reports whether the attribute was found and converted, not whether the setter ran.
        /// </summary>
        private static bool FindAndApplyAttributeForVariable<T>(XmlAttributeCollection inAttributeCollection, string keyName, System.Action<T> applyCB, bool applyLogicIfFail = false, bool ignoreCase = false)
        {
            T fndVal;
            bool shouldApply;
            bool found;
            if(FindAndConvertNamedAttributeValue<T>(inAttributeCollection, keyName, out fndVal, ignoreCase))
            {
                shouldApply = true;
                found = true;
            }
            else
            {
                shouldApply = applyLogicIfFail;
                found = false;
            }

            // A null callback is allowed, which turns the call into a presence-and-conversion
            // test.
            if(shouldApply && applyCB != null)
            { applyCB(fndVal); }

            return found;
        }

    }

}// namespace
