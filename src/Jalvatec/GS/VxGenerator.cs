/*
 * Loads generator settings from an XML configuration file and then holds them, along with the
 * current exposure settings, for the rest of the program to read and change. The string
 * constructor runs the load once. It reads the connection type and port first, then the capability
 * flags from QueryFunction elements into a bitmask, then the dose table lists (kV range, mA, ms,
 * mAs, density, film speed) and the default exposure and AEC values. Only an unparsable file or a
 * failure in the dose table makes the load report failure, and even then the object is kept with
 * whatever was filled in. Callers then test capabilities with FunctionSupport, map values to list
 * positions with the index methods, and use the properties, which all read and write the one
 * m_stVGIDataInfo record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Jalvatec.GS
{
    class VxGenerator
    {
        private const string className = "VxGenerator";

        /// <summary>
        /// This single record is shared by every loader and property. It holds the capability
        /// bitmask, the dose and AEC modes, the current exposure values and their defaults, so a
        /// setter here changes what the matching getter and FunctionSupport return.
        /// </summary>
        protected Protocol_VGI.VGI_DATA_INFO m_stVGIDataInfo;

        /// <summary>
        /// Path of the XML file read by the string constructor; it stays null with the
        /// parameterless constructor, which loads nothing.
        /// </summary>
        protected string m_configFile;
        protected string m_ConnectionType;
        protected string m_Port;

        /// <summary>
        /// Focus values come from the optional Focus attribute of each MA entry, and entries
        /// without it add nothing here, so positions line up with m_vMA only when every MA entry
        /// carries one.
        /// </summary>
        protected List<int> m_Focus = new List<int>();
        /// <summary>
        /// Holds every whole kV from the KV Min to Max inclusive, so a position in this list is the
        /// kV minus Min.
        /// </summary>
        protected List<int> m_vKV = new List<int>();
        /// <summary>
        /// The mA, ms, mAs and density lists keep the order of the entries in the file, and the
        /// index methods search them by exact equality.
        /// </summary>
        protected List<double> m_vMA = new List<double>();
        protected List<double> m_vMS = new List<double>();
        protected List<double> m_vMAS = new List<double>();
        protected List<double> m_vDen = new List<double>();
        /// <summary>
        /// Receptor names are filled only through AddReceptor, never from the configuration file.
        /// </summary>
        protected List<string> m_vReceptor = new List<string>();
        /// <summary>
        /// Film speed labels from FilmSpeed entries, or Slow, Medium and Fast when the file lists
        /// none.
        /// </summary>
        protected List<string> m_vFilmSpeed = new List<string>();

        // only for nortaren
        protected byte BackupModeForAec;
        /// <summary>
        /// Bitmask of AEC fields enabled by DefaultAECValue elements; bits are only ORed in, so it
        /// starts at zero and further elements can only add fields.
        /// </summary>
        protected uint m_DefaultAecValue;
        /// <summary>
        /// Exposed through maxSmallMA; the loader leaves it at zero.
        /// </summary>
        protected int m_maxSmallMA;

#region Construction/Destruction
        /// <summary>
        /// No file is loaded here, so every list stays empty and the record keeps its initial state
        /// until the setters fill it.
        /// </summary>
        public VxGenerator()
        {
            Logger.Log.d(className, "VxGenerator base");
        }

        /// <summary>
        /// Loads the file at once; a failed load is only logged, so the object exists even with
        /// empty or partly filled lists and the caller gets no failure signal.
        /// </summary>
        public VxGenerator(string configFile)
        {
            Logger.Log.d(className, "VxGenerator");
            m_configFile = configFile;
            if (!initializeData())
            {
                Logger.Log.d(className, "Uncompleted initializing VxGenerator");
            }
        }
#endregion


        /// <summary>
        /// ANDs func with the capability mask: with nFunction 0b0101 and func 0b0100 the result is
        /// 0b0100, so it returns true. If func holds several bits, one matching bit is enough.
        /// </summary>
        public bool FunctionSupport( GS_FUNCTION func)
        {
            return ((m_stVGIDataInfo.nFunction & (uint)func) != 0);
        }

        /// <summary>
        /// Turns the XML load into the single pass-or-fail result the constructor logs.
        /// </summary>
        private bool initializeData()
        {
            Logger.Log.d(className, "Load Configuration files ...");
            if (!LoadXMLForInit(m_configFile))
            {
                Logger.Log.d(className, "Failed to load GS config file.");
                return false;
            }

            Logger.Log.d(className, "Initialized data complete.");
            return true;
        }

        private bool LoadXMLForInit(string sConfigFile)
        {
            Logger.Log.d(className, "LoadXMLForInit file :{0}", sConfigFile);

            XmlDocument xml = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched
            // during the load.
            xml.XmlResolver = null;
            try
            {
                // Any load or parse error, such as a missing file or malformed XML, ends with
                // false before any list is touched.
                xml.Load(sConfigFile);
            }
            catch (System.Exception e)
            {
                return false;
            }

            // The connection result does not change what this method returns; a missing Type or
            // Port only leaves that field null.
            InitConnectionInfo(xml);

            // Query functions never fail the load; only the dose table result below decides the
            // return value.
            InitQueryFunction(xml);

            if (!InitDoseTable(xml))
                return false;

            return true;
        }

        /// <summary>
        /// Fills the value lists and defaults from the parsed document. Each list section returns
        /// false at the first child with no readable Value, which leaves earlier sections and
        /// earlier children in place, so a failed load can leave lists partly filled. Default
        /// values and AEC fields never fail; a missing attribute there falls back to 0 or -1 as
        /// each catch shows.
        /// </summary>
        private bool InitDoseTable(XmlDocument xml)
        {
            Logger.Log.d(className, "InitDoseTable");

            // The dose table information (except KV, MA, MS, MAS) should be obtained from the GS which supports the dose dable function.
            // MA
            foreach (XmlNode Node in xml.GetElementsByTagName("MA"))
            {
                // Every child element of every MA element is one entry. GetElementsByTagName finds
                // MA elements anywhere in the document, so two MA sections append into one list.
                foreach (XmlElement vMeNode in Node)
                {
                    try
                    {
                        // A missing Value attribute makes the indexer return null and the .Value
                        // access throw, which is how an absent value lands in the catch. The
                        // invariant culture makes 0.5 parse the same under any locale.
                        m_vMA.Add(Convert.ToDouble(vMeNode.Attributes["Value"].Value, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    catch (Exception e)
                    {
                        Logger.Log.d(className, "No Value of MA in Dose Table.");
                        return false;
                    }
                    try
                    {
                        // Focus is optional, so a failure here is swallowed and the entry keeps
                        // its mA value.
                        m_Focus.Add(Convert.ToInt32(vMeNode.Attributes["Focus"].Value, CultureInfo.InvariantCulture));
                    }
                    catch(Exception e)
                    {

                    }
                }
            }

            // MS
            foreach (XmlNode MSNode in xml.GetElementsByTagName("MS"))
            {
                foreach (XmlElement vMeNode in MSNode)
                {
                    try
                    {
                        // Same rule as mA: a missing or unparsable Value stops the whole load with
                        // false.
                        m_vMS.Add(Convert.ToDouble(vMeNode.Attributes["Value"].Value, CultureInfo.InvariantCulture));
                    }
                    catch (Exception e)
                    {
                        Logger.Log.d(className, "No Value of MS in Dose Table.");
                        return false;
                    }
                }
            }

            // MAS
            foreach (XmlNode MasNode in xml.GetElementsByTagName("MAS"))
            {
                foreach (XmlElement vMeNode in MasNode)
                {
                    try
                    {
                        m_vMAS.Add(Convert.ToDouble(vMeNode.Attributes["Value"].Value, CultureInfo.InvariantCulture));
                    }
                    catch (Exception e)
                    {
                        Logger.Log.d(className, "No Value of MAS in Dose Table.");
                        return false;
                    }
                }
            }

            // Density
            foreach (XmlNode DenNode in xml.GetElementsByTagName("Density"))
            {
                foreach (XmlElement vNode in DenNode)
                {
                    try
                    {
                        // Densities are stored as given; GetDensityToIndex later treats the first
                        // and last entries as the lower and upper bounds.
                        m_vDen.Add(Convert.ToDouble(vNode.Attributes["Value"].Value, CultureInfo.InvariantCulture));
                    }
                    catch (Exception e)
                    {
                        Logger.Log.d(className, "No Value of Density in Dose Table.");
                        return false;
                    }
                }
            }

            foreach (XmlNode node in xml.GetElementsByTagName("FilmSpeed"))
            {
                foreach (XmlElement element in node)
                {
                    try
                    {
                        // Film speed labels are kept as raw strings with no parsing.
                        m_vFilmSpeed.Add(element.Attributes["Value"].Value);
                    }
                    catch (Exception e)
                    {
                        Logger.Log.d(className, "No Value of FilmSpeed list.");
                        return false;
                    }
                }
            }
            // The fallback runs only when no FilmSpeed entries exist at all; listing even one
            // speed replaces all three defaults.
            if (m_vFilmSpeed.Count() == 0)
            {
                m_vFilmSpeed.Add("Slow");
                m_vFilmSpeed.Add("Medium");
                m_vFilmSpeed.Add("Fast");
            }

            // KV
            XmlNodeList KVNode = xml.GetElementsByTagName("KV");

            // These bounds apply when no KV element exists, giving 111 entries from 40 to 150.
            int nMin = 40;
            int nMax = 150;

            // With several KV elements the last one read sets the range, because each overwrites
            // nMin and nMax.
            foreach (XmlElement vKVNode in KVNode)
            {
                try
                {
                    // If Min parses but Max fails, nMin already holds the new value, but the
                    // method returns false before the list is built.
                    nMin = Convert.ToInt32(vKVNode.Attributes["Min"].Value);
                    nMax = Convert.ToInt32(vKVNode.Attributes["Max"].Value);
                }
                catch (Exception e)
                {
                    Logger.Log.d(className, "No Min or Max of KV in Dose Table.");
                    return false;
                }
            }

            // Example: Min 50 and Max 52 give 50, 51, 52. If Min is above Max the loop never runs
            // and the list stays empty, so GetKvToIndex returns -1 for every kV.
            for (int mIndex = nMin; mIndex <= nMax; mIndex++)
            {
                m_vKV.Add(mIndex);
            }

            // Each DefaultValue attribute is read on its own, so one missing attribute does not
            // stop the others; each chained assignment sets the current value and its default
            // together.
            foreach (XmlElement vNode in xml.GetElementsByTagName("DefaultValue"))
            {
                try
                {
                    // Convert.ToByte throws for values above 255 or below 0, which falls into the
                    // catch and sets both kV values to 0.
                    m_stVGIDataInfo.nKV = m_stVGIDataInfo.nDefaultKV = Convert.ToByte(vNode.Attributes["KV"].Value);
                }
                catch (Exception e)
                {
                    Logger.Log.d(className, "No KV of DefaultValue in Dose Table.");
                    m_stVGIDataInfo.nKV = 0;
                    m_stVGIDataInfo.nDefaultKV = 0;
                }
                try
                {
                    m_stVGIDataInfo.dMA = m_stVGIDataInfo.dDefaultMA = Convert.ToDouble(vNode.Attributes["MA"].Value, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    Logger.Log.d(className, "No MA of DefaultValue in Dose Table.");
                    // Only the default becomes -1 here; the current mA keeps whatever value the
                    // record already held, and ms and mAs below follow the same pattern.
                    m_stVGIDataInfo.dDefaultMA = -1;
                }
                try
                {
                    m_stVGIDataInfo.dMS = m_stVGIDataInfo.dDefaultMS = Convert.ToDouble(vNode.Attributes["MS"].Value, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    Logger.Log.d(className, "No MS of DefaultValue in Dose Table.");
                    m_stVGIDataInfo.dDefaultMS = -1;
                }
                try
                {
                    m_stVGIDataInfo.dMAS = m_stVGIDataInfo.dDefaultMAS = Convert.ToDouble(vNode.Attributes["MAS"].Value, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    Logger.Log.d(className, "No mAS of DefaultValue in Dose Table.");
                    m_stVGIDataInfo.dDefaultMAS = -1;
                }

                try
                {
                    m_stVGIDataInfo.dDensity = m_stVGIDataInfo.dDefaultDensity = Convert.ToDouble(vNode.Attributes["Density"].Value, CultureInfo.InvariantCulture);
                }
                catch (System.Exception)
                {
                    Logger.Log.d(className, "No Density of DefaultValue in Dose Table.");
                    // Unlike mA, ms and mAs, a missing density sets both the current and the
                    // default value to -1.
                    m_stVGIDataInfo.dDensity = m_stVGIDataInfo.dDefaultDensity = -1;
                }
            }





            // A side field is enabled only when its attribute parses to exactly 1; any other
            // number leaves the bit clear, and a missing or non-numeric attribute is logged and
            // skipped.
            foreach (XmlElement vNode in xml.GetElementsByTagName("DefaultAECValue"))
            {

                try
                {
                    if (Convert.ToInt32(vNode.Attributes["Left"].Value) == 1)
                        m_DefaultAecValue |= Protocol_VGI.AEC_LEFT_ENABLE;
                }
                catch (Exception e)
                {
                    Logger.Log.d(className, "No Left of DefaultAECValue");
                }
                try
                {
                    if (Convert.ToInt32(vNode.Attributes["Center"].Value) == 1)
                        m_DefaultAecValue |= Protocol_VGI.AEC_CENTER_ENABLE;
                }
                catch (Exception e)
                {
                    Logger.Log.d(className, "No Center of DefaultAECValue");
                }
                try
                {
                    if (Convert.ToInt32(vNode.Attributes["Right"].Value) == 1)
                        m_DefaultAecValue |= Protocol_VGI.AEC_RIGHT_ENABLE;
                }
                catch (Exception e)
                {
                    Logger.Log.d(className, "No Right of DefaultAECValue");
                }
            }

            return true;
        }

        /// <summary>
        /// Reads Type and Port from each ConnectionInfo element, so with several elements the last
        /// one read wins. A missing Type does not stop Port from being read, and either one missing
        /// makes the result false.
        /// </summary>
        private bool InitConnectionInfo(XmlDocument xml)
        {
            Logger.Log.d(className, "InitConnectionInfo");

            XmlNodeList node = xml.GetElementsByTagName("ConnectionInfo");

            bool bRet = true;

            foreach (XmlElement vNode in node)
            {
                try
                {
                    m_ConnectionType = vNode.Attributes["Type"].Value;
                    bRet &= true;
                }
                catch (Exception e)
                {
                    bRet = false;
                    Logger.Log.d(className, "No defined Connection type.");
                }

                try
                {
                    // Port="3" becomes "COM3", so the attribute is expected to hold only the
                    // number.
                    m_Port = "COM" + vNode.Attributes["Port"].Value;
                    bRet &= true;
                }
                catch (Exception e)
                {
                    bRet = false;
                    Logger.Log.d(className, "No defined connection port.");
                }
            }

            return bRet;
        }

        /// <summary>
        /// Builds the capability bitmask from the child elements of each QueryFunction element. A
        /// flag is set only when its child exists and its Value attribute is exactly the string
        /// "1", so "true" or " 1" leave it clear. nFunction and nDOSEMode are cleared first, but
        /// nAECType is not, so it keeps its earlier value when no AEC flag is set.
        /// </summary>
        private void InitQueryFunction(XmlDocument xml)
        {
            Logger.Log.d(className, "InitQueryFunction");
            m_stVGIDataInfo.nFunction = 0;
            m_stVGIDataInfo.nDOSEMode = 0;
            // Counts the checks that set no flag, for the log only. 31 checks run per
            // QueryFunction element, so an element with no enabled children adds 31.
            int nUndefined = 0;

            // Several QueryFunction elements OR their flags together, and later ones can overwrite
            // the dose mode and AEC type.
            foreach (XmlNode Nodes in xml.GetElementsByTagName("QueryFunction"))
            {
                // An exception partway through skips the remaining checks for that element, but
                // bits already set stay in the mask.
                try
                {
                    // Nodes["name"] returns the first child element with that name or null, so the
                    // null checks cover both a missing child and a missing attribute.
                    if (Nodes["Support2PMode"] != null && Nodes["Support2PMode"].Attributes["Value"] != null && Nodes["Support2PMode"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.Support2PMode;
                        m_stVGIDataInfo.nDOSEMode = Protocol_VGI.DOSE_MODE_2P;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["Support3PMode"] != null && Nodes["Support3PMode"].Attributes["Value"] != null && Nodes["Support3PMode"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.Support3PMode;
                        // This is checked after 2P, so when both are enabled the dose mode ends as
                        // 3P.
                        m_stVGIDataInfo.nDOSEMode = Protocol_VGI.DOSE_MODE_3P;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["kvControl"] != null && Nodes["kvControl"].Attributes["Value"] != null && Nodes["kvControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.kvControl;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["mAin3PControl"] != null && Nodes["mAin3PControl"].Attributes["Value"] != null && Nodes["mAin3PControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.mAin3PControl;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["mAin2PControl"] != null && Nodes["mAin2PControl"].Attributes["Value"] != null && Nodes["mAin2PControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.mAin2PControl;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    // Either spelling of the element name sets the same flag.
                    if (Nodes["mAsConrol"] != null && Nodes["mAsConrol"].Attributes["Value"] != null && Nodes["mAsConrol"].Attributes["Value"].Value == "1"
                       || Nodes["mAsControl"] != null && Nodes["mAsControl"].Attributes["Value"] != null && Nodes["mAsControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.mAsControl;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["msControl"] != null && Nodes["msControl"].Attributes["Value"] != null && Nodes["msControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.msControl;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["mAinAECControl"] != null && Nodes["mAinAECControl"].Attributes["Value"] != null && Nodes["mAinAECControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.mAinAECControl;
                        // AEC type 1 goes with the mA variants and 2 with the mAs variants. The
                        // last enabled one in this order wins, so mAsinAEC3PControl overrides the
                        // others when set.
                        m_stVGIDataInfo.nAECType = 1;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["mAsinAECControl"] != null && Nodes["mAsinAECControl"].Attributes["Value"] != null && Nodes["mAsinAECControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.mAsinAECControl;
                        m_stVGIDataInfo.nAECType = 2;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["msinAECControl"] != null && Nodes["msinAECControl"].Attributes["Value"] != null && Nodes["msinAECControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.msinAECControl;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["mAinAEC3PControl"] != null && Nodes["mAinAEC3PControl"].Attributes["Value"] != null && Nodes["mAinAEC3PControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.mAinAEC3PControl;
                        m_stVGIDataInfo.nAECType = 1;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["mAsinAEC3PControl"] != null && Nodes["mAsinAEC3PControl"].Attributes["Value"] != null && Nodes["mAsinAEC3PControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.mAsinAEC3PControl;
                        m_stVGIDataInfo.nAECType = 2;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["msinAEC3PControl"] != null && Nodes["msinAEC3PControl"].Attributes["Value"] != null && Nodes["msinAEC3PControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.msinAEC3PControl;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["FocusControl"] != null && Nodes["FocusControl"].Attributes["Value"] != null && Nodes["FocusControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.FocusControl;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["FocusIndirectControl"] != null && Nodes["FocusIndirectControl"].Attributes["Value"] != null && Nodes["FocusIndirectControl"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.FocusIndirectControl;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportAEC"] != null && Nodes["SupportAEC"].Attributes["Value"] != null && Nodes["SupportAEC"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportAEC;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportAECDensity"] != null && Nodes["SupportAECDensity"].Attributes["Value"] != null && Nodes["SupportAECDensity"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportAECDensity;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportAECFilmSpeed"] != null && Nodes["SupportAECFilmSpeed"].Attributes["Value"] != null && Nodes["SupportAECFilmSpeed"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportAECFilmSpeed;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["ErrorResetable"] != null && Nodes["ErrorResetable"].Attributes["Value"] != null && Nodes["ErrorResetable"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.ErrorResetable;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["ErrorBeep"] != null && Nodes["ErrorBeep"].Attributes["Value"] != null && Nodes["ErrorBeep"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.ErrorBeep;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["ErrorResetUI"] != null && Nodes["ErrorResetUI"].Attributes["Value"] != null && Nodes["ErrorResetUI"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.ErrorResetUI;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportReceptorMapping"] != null && Nodes["SupportReceptorMapping"].Attributes["Value"] != null && Nodes["SupportReceptorMapping"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportReceptorMapping;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportReorderReceptorList"] != null && Nodes["SupportReorderReceptorList"].Attributes["Value"] != null && Nodes["SupportReorderReceptorList"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportReorderReceptorList;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportBuckyMapping"] != null && Nodes["SupportBuckyMapping"].Attributes["Value"] != null && Nodes["SupportBuckyMapping"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportBuckyMapping;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportHU"] != null && Nodes["SupportHU"].Attributes["Value"] != null && Nodes["SupportHU"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportHU;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportExposuredDose"] != null && Nodes["SupportExposuredDose"].Attributes["Value"] != null && Nodes["SupportExposuredDose"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportExposuredDose;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportReconnectDevice"] != null && Nodes["SupportReconnectDevice"].Attributes["Value"] != null && Nodes["SupportReconnectDevice"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportReconnectDevice;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["SupportDAP"] != null && Nodes["SupportDAP"].Attributes["Value"] != null && Nodes["SupportDAP"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.SupportDAP;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    if (Nodes["CanUseSecondMonitor"] != null && Nodes["CanUseSecondMonitor"].Attributes["Value"] != null && Nodes["CanUseSecondMonitor"].Attributes["Value"].Value == "1")
                    {
                        m_stVGIDataInfo.nFunction |= (uint)GS_FUNCTION.CanUseSecondMonitor;
                    }
                    else
                    {
                        nUndefined++;
                    }

                    // These two children only add to the count; no bit in the mask depends on
                    // them.
                    if (Nodes["UseBackupMas"] == null || Nodes["UseBackupMas"].Attributes["Value"] == null || Nodes["UseBackupMas"].Attributes["Value"].Value != "1")
                    {
                        nUndefined++;
                    }

                    if (Nodes["UseReceptorInStep"] == null || Nodes["UseReceptorInStep"].Attributes["Value"] == null || Nodes["UseReceptorInStep"].Attributes["Value"].Value != "1")
                    {
                        nUndefined++;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.d(className, "Exception occurred in InitQueryFunction: {0}", e.ToString());
                }

            }

            if (nUndefined > 0)
            {
                Logger.Log.d(className, "Amount of no existing QueryFunction : {0}", nUndefined);
            }
        }

        /// <summary>
        /// The setter replaces the whole mask, which changes every later FunctionSupport answer.
        /// </summary>
        public uint QueryFunction
        {
            get { return m_stVGIDataInfo.nFunction; }
            set { m_stVGIDataInfo.nFunction = value; }
        }

        /* Nortaren Series for Film Speed*/        
        public List<string> GetAecFilmSpeedList()
        {
            // Returns the stored list itself, so changes made by the caller show up in this
            // instance.
            return m_vFilmSpeed;
        }

        /* Nortaren Series for Film Speed*/
        public string GetAecFilmSpeedListString()
        {
            // Joins the labels with a backslash, so Slow, Medium and Fast become Slow\Medium\Fast.
            // The separator is added only once key is non-empty, so an empty first label drops the
            // separator before the next one: "" and "A" give "A".
            string key = "";
            foreach (string data in m_vFilmSpeed)
            {
                if (key != "")
                {
                    key = key + ("\\" + data);
                }
                else
                {
                    key = key + data;
                }
            }
            return key;
        }

        public void AddReceptor(string receptor)
        {
            Logger.Log.d(className, "AddReceptor :{0}", receptor);
            // Receptors are appended in call order, which defines the indexes used by
            // GetIndexToValue_Receptor; duplicates are kept.
            m_vReceptor.Add(receptor);
        }

        public List<string> GetReceptorList()
        {
            return m_vReceptor;
        }

        public string GetIndexToValue_Receptor(int nIndex)
        {
            // An index that is out of range or negative returns an empty string instead of
            // throwing.
            if (m_vReceptor.Count > nIndex && nIndex > -1)
            {
                return m_vReceptor[nIndex];
            }
            return "";
        }

        public string GetReceptorListString()
        {
            // Uses the same backslash joining rule as GetAecFilmSpeedListString.
            string key = "";
            foreach (string data in m_vReceptor)
            {
                if (key != "")
                {
                    key = key + ("\\" + data);
                }
                else
                {
                    key = key + data;
                }
            }
            return key;
        }

        // Index conversion
        public int GetKvToIndex(int nKV)
        {
            // Linear search that returns the first match or -1. Because the list is consecutive
            // from Min, with the default 40 to 150 range a kV of 70 maps to 30 and 151 maps to -1.
            if (m_vKV.Count > 0)
            {
                for (int i = 0; i < m_vKV.Count; i++)
                {
                    if (nKV == m_vKV[i])
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public int GetMaToIndex(double dMA)
        {
            if (m_vMA.Count > 0)
            {
                for (int i = 0; i < m_vMA.Count; i++)
                {
                    // Exact double equality: a value parsed from the file, such as 12.5, matches
                    // itself, but a computed 0.1 + 0.2 does not match an entry of 0.3. The ms and
                    // mAs searches below work the same way.
                    if (dMA == m_vMA[i])
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public int GetMsToIndex(double dMS)
        {
            if (m_vMS.Count > 0)
            {
                for (int i = 0; i < m_vMS.Count; i++)
                {
                    if (dMS == m_vMS[i])
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        public int GetMasToIndex(double dMAS)
        {
            if (m_vMAS.Count > 0)
            {
                for (int i = 0; i < m_vMAS.Count; i++)
                {
                    if (dMAS == m_vMAS[i])
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public int GetDensityToIndex(double dDensity)
        {
            // The bounds check treats the first entry as the lowest and the last as the highest.
            // With -2, -1, 0, 1, 2 the value 3, or any value on an empty list, gives -999999. The
            // value 0.5 is in range but not listed, so FindIndex gives -1, and 1 gives 3.
            if (DensityList.Count == 0 || dDensity < DensityList[0] || dDensity > DensityList[DensityList.Count - 1])
                return -999999;

            return DensityList.FindIndex(data => dDensity == data);
        }

        // Default
        public byte DefaultKV
        {
            // The defaults come from the DefaultValue element; without one they keep the record's
            // initial values.
            get { return m_stVGIDataInfo.nDefaultKV; }
        }

        public double DefaultMA
        {
            get { return m_stVGIDataInfo.dDefaultMA; }
        }

        public double DefaultMS
        {
            get { return m_stVGIDataInfo.dDefaultMS; }
        }

        public double DefaultMAS
        {
            get { return m_stVGIDataInfo.dDefaultMAS; }
        }

        /// <summary>
        /// Setting Density changes only the current value; DefaultDensity keeps the value loaded
        /// from the file.
        /// </summary>
        public double Density
        {
            get { return m_stVGIDataInfo.dDensity; }
            set { m_stVGIDataInfo.dDensity = value; }
        }

        public double DefaultDensity
        {
            get { return m_stVGIDataInfo.dDefaultDensity; }
        }

        public double DefaultBackupAEC
        {
            get { return m_stVGIDataInfo.dDefaultBackupAEC; }
        }

        /// <summary>
        /// The AEC field bitmask from DefaultAECValue, kept apart from AecFieldValue, which holds
        /// the current fields.
        /// </summary>
        public uint DefaultAecField
        {
            get { return m_DefaultAecValue; }
        }

        // Exposure Value
        public byte KV
        {
            // Current exposure values start from the DefaultValue element, and no setter checks
            // them against the dose table lists.
            get { return m_stVGIDataInfo.nKV; }
            set { m_stVGIDataInfo.nKV = value; }
        }

        public double MA
        {
            get { return m_stVGIDataInfo.dMA; }
            set { m_stVGIDataInfo.dMA = value; }
        }

        public double MS
        {
            get { return m_stVGIDataInfo.dMS; }
            set { m_stVGIDataInfo.dMS = value; }
        }

        public double MAS
        {
            get { return m_stVGIDataInfo.dMAS; }
            set { m_stVGIDataInfo.dMAS = value; }
        }

        public byte Receptor
        {
            get { return m_stVGIDataInfo.nReceptor; }
            set { m_stVGIDataInfo.nReceptor = value; }
        }

        public byte Focus
        {
            get { return m_stVGIDataInfo.nFOCUS; }
            set { m_stVGIDataInfo.nFOCUS = value; }
        }

        public byte DoseMode
        {
            // Starts as the mode chosen by InitQueryFunction: 2P, 3P, or 0 when neither is
            // enabled.
            get { return m_stVGIDataInfo.nDOSEMode; }
            set { m_stVGIDataInfo.nDOSEMode = value; }
        }

        public byte AecFilm
        {
            get { return m_stVGIDataInfo.nAECFilm; }
            set { m_stVGIDataInfo.nAECFilm = value; }
        }

        public uint AecFieldValue
        {
            get { return m_stVGIDataInfo.nAECValue; }
            set { m_stVGIDataInfo.nAECValue = value; }
        }

        public byte AecType
        {
            // Starts as 1 or 2 when InitQueryFunction finds an enabled AEC control flag.
            get { return m_stVGIDataInfo.nAECType; }
            set { m_stVGIDataInfo.nAECType = value; }
        }

        // NORTAREN Series variables
        public int maxSmallMA
        {
            get { return m_maxSmallMA; }
            set { m_maxSmallMA = value; }
        }

        public byte AecBackupMode
        {
            get { return BackupModeForAec; }
            set { BackupModeForAec = value; }
        }
        
        public int IndexDensity
        {
            get { return m_stVGIDataInfo.nIndexDensity; }
            set { m_stVGIDataInfo.nIndexDensity = value; }
        }

        public int HeatUnit
        {
            get { return m_stVGIDataInfo.nHU; }
            set { m_stVGIDataInfo.nHU = value; }
        }
        
        public byte ExposureStatus
        {
            get { return m_stVGIDataInfo.nEXPOSUREStatus; }
            set { m_stVGIDataInfo.nEXPOSUREStatus = value; }
        }

        public string ConnectionType
        {
            // Null when the file had no ConnectionInfo element or no Type attribute.
            get { return m_ConnectionType; }   
        }

        public string Port
        {
            get { return m_Port; }
        }        

        // Getter
        public List<int> KvList
        {
            // These getters return the stored lists themselves, not copies.
            get { return m_vKV; }
        }

        public List<double> MaList
        {
            get { return m_vMA; }
        }

        public List<double> MsList
        {
            get { return m_vMS; }
        }

        public List<double> MasList
        {
            get { return m_vMAS; }
        }

        /* Nortaren Series for Density */
        public List<double> DensityList
        {
            get { return m_vDen; }
        }
    }
}
