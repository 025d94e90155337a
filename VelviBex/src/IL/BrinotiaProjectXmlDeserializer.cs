/*
 * Turns a saved project XML document into a BrinotiaProjectDTO, reading the header, per-object
 * user settings, every project element, the mobile display grids and an optional encrypted
 * security block. DeserializeBrinotiaProject runs these steps in a fixed order. The header and
 * version numbers come first because the user-setting, mem-cell and connection readers branch on
 * them. Mobile displays come last because they only link to elements already collected in
 * RomElementDTOs. Every element reader goes through DeserializeStandardRomHeader, whose layout is
 * picked by the Before2Version flag, and finished projects are kept in a static cache keyed by the
 * whole document text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml.XPath;

using WELLERO.Model;

using VelviBex.Model;
using VelviBex.UsersManagement.Model;
using VelviBex.CommonData;
using VelviBex.Utils;



namespace VelviBex.IL
{
    public class BrinotiaProjectXmlDeserializer
    {
        #region Fields

        /// <summary>
        /// Shared by all instances for the life of the process and never cleared; the key is the
        /// full text of the document, so any change to the XML gives a separate entry.
        /// </summary>
        static Dictionary<string, BrinotiaProjectDTO> memCache = new Dictionary<string, BrinotiaProjectDTO>();
        /// <summary>
        /// Selects the older header layout in DeserializeStandardRomHeader; it is read for each
        /// element, so it has to be set before DeserializeBrinotiaProject is called.
        /// </summary>
        private bool before2Version=false;

        #endregion
        /// <summary>
        /// Returns the cached DTO when the same document text was read before, even if
        /// Before2Version has changed since then. Otherwise it builds the DTO in this order:
        /// header, version bytes, user settings, ordinary elements, mobile displays. It stores the
        /// DTO in the cache before the security block is attempted.
        /// </summary>
        public BrinotiaProjectDTO DeserializeBrinotiaProject(XDocument xDoc)
        {
            if (memCache.ContainsKey(xDoc.ToString()))
            {
                return memCache[xDoc.ToString()];
            }
            
            BrinotiaProjectDTO projectDTO = new BrinotiaProjectDTO();
            DeserializeHeader(xDoc, projectDTO);
            // In the default unchecked context the byte cast keeps only the low 8 bits, e.g. 258
            // becomes 2; these bytes must be set before user settings and vector elements are
            // read, because both compare them.
            projectDTO.HeaderDTO.VersionMajor = (byte)GetVersionMajor(xDoc);
            projectDTO.HeaderDTO.VersionMinor = (byte)GetVersionMinor(xDoc);
            projectDTO.HeaderDTO.VersionBuild = (byte)GetVersionBuild(xDoc);

            DeserializeUserSettings(xDoc, projectDTO);
            // Every direct child of ProjectElements is dispatched by its tag name;
            // MobileDisplayProperties children are passed over in this loop because
            // DeserializeElement has no branch for them.
            var elements = xDoc.Root.XPathSelectElements("./ProjectElements").Elements();
            foreach (XElement element in elements)
            {
                DeserializeElement(element, projectDTO);
            }
            // Mobile displays are read in a second pass so that every element they may reference
            // is already in RomElementDTOs.
            elements = xDoc.Root.XPathSelectElements("./ProjectElements/MobileDisplayProperties");
            foreach (XElement mdp in elements)
            {
                DeserializeMobileDisplayProperties(mdp, projectDTO);
            }
            // The entry is written before the security block runs, so a failure there does not
            // stop the project from being cached or returned.
            memCache[xDoc.ToString()] = projectDTO;

            //Security
            try
            {
                // The Security text is expected as two parts separated by "$$$"; the second part
                // is passed as the first argument of Decrypt and the first part as the second. A
                // missing Security element, fewer than two parts, a failed decryption or invalid
                // JSON all end in the empty catch, and Security is then not assigned by this
                // method.
                var sec = xDoc.Root.XPathSelectElement("./Security").Value;
                string[] strings = sec.Split(new[] { "$$$" },
                    StringSplitOptions.RemoveEmptyEntries);

                string decryptedString = StringCipher.Decrypt(strings[1], strings[0]);

                projectDTO.Security = JsonConvert.DeserializeObject<UsersManagement.Model.Security>(decryptedString);
            }
            catch (Exception)
            {
            }
            return projectDTO;
        }
        /// <summary>
        /// Chooses between the pre-2 header reader and the current one for every element read
        /// afterwards.
        /// </summary>
        public bool Before2Version
        {
            get { return this.before2Version; }
            set { this.before2Version = value; }
        }
        public static int GetVersionMajor(XDocument xDoc)
        {
            // An absent element yields 0 through GetHeader, as do the other version getters.
            return GetHeader(xDoc, "./Header/VersionMajor");
        }
        public static int GetVersionMinor(XDocument xDoc)
        {
            return GetHeader(xDoc, "./Header/VersionMinor");
        }
        public static int GetVersionBuild(XDocument xDoc)
        {
            return GetHeader(xDoc, "./Header/VersionBuild");
        }
        public static int GetVersionRevision(XDocument xDoc)
        {
            return GetHeader(xDoc, "./Header/VersionRevision");
        }

        /// <summary>
        /// Looks up one header element by the given XPath and parses its text as an int; an absent
        /// element gives 0, while present but non-numeric text makes int.Parse throw
        /// FormatException, which is not caught here.
        /// </summary>
        private static int GetHeader(XDocument xDoc, string xmlElementName)
        {
            string stringGh = xDoc.Root.XPathSelectElement(xmlElementName)?.Value;
            return stringGh != null ? int.Parse(stringGh) : 0;
        }
        public static Version GetLibraryVersion(XDocument xDoc)
        {
            XElement libraryVersionElement = xDoc.Root.XPathSelectElement("./Header/LibraryVersion");
            XmlSerializer serializer = new XmlSerializer(typeof(Version));
            return libraryVersionElement != null ? new Version(libraryVersionElement.Value) : new Version(0, 0, 0, 0);
        }
        
        /// <summary>
        /// The "//UserSetting" path matches UserSetting elements at any depth in the document, not
        /// only under the root. All collected settings go into one new UserSettingsDTO, which
        /// replaces whatever the project held before.
        /// </summary>
        private void DeserializeUserSettings(XDocument xDoc, BrinotiaProjectDTO projectDTO)
        {
            UserSettingsDTO userSettingsDTO = new UserSettingsDTO();
            var settingsConteiners = xDoc.Root.XPathSelectElements("//UserSetting");
            foreach (var settingConteiner in settingsConteiners)
            {
                DeserializeUserSetting(settingConteiner, userSettingsDTO, projectDTO);
            }
            projectDTO.UserSettingsDto = userSettingsDTO;
        }
        /// <summary>
        /// Reads ObjectId and VectorElementName from attributes, so a container missing either
        /// attribute throws NullReferenceException when .Value is read. Each MemCell child becomes
        /// a MemCellDTO with Name and Value. A container without any MemCell is dropped rather than
        /// added empty.
        /// </summary>
        private void DeserializeUserSetting(XElement container, UserSettingsDTO userSettingsDTO, BrinotiaProjectDTO projectDTO)
        {
            UserSettingDTO userSettingDTO = new UserSettingDTO();

            userSettingDTO.ObjectId = int.Parse(container.Attribute("ObjectId").Value);
            userSettingDTO.VectorElementName = container.Attribute("VectorElementName").Value;

            var settings = container.XPathSelectElements("./MemCell");

            foreach (var setting in settings)
            {
                MemCellDTO memCellDTO = new MemCellDTO();
                userSettingDTO.Settings.Add(memCellDTO);
                memCellDTO.CellName = setting.XPathSelectElement("./Name").Value;
                memCellDTO.CellValue = setting.XPathSelectElement("./Value").Value;

                // Major, minor and build are each tested on their own, e.g. header 2.5.1 reads
                // SubType while 2.5.0 does not.
                if (projectDTO.HeaderDTO.VersionMajor >= 2 &&
                    projectDTO.HeaderDTO.VersionMinor >= 5 &&
                    projectDTO.HeaderDTO.VersionBuild > 0)
                {
                    WELLERO.Model.MemCellSubType subType;                   
                    // TryParse leaves subType at the enum's default value when SubType is absent
                    // (null input) or holds text that is neither a member name nor a number, so
                    // such cells still get a value.
                    Enum.TryParse<WELLERO.Model.MemCellSubType>(setting.XPathSelectElement("./SubType")?.Value, out subType);
                    memCellDTO.SubType = subType;
                }
            }
            if (userSettingDTO.Settings.Count > 0) userSettingsDTO.UserSettings.Add(userSettingDTO);
        }

        /// <summary>
        /// Header fields are read one after another with no error handling, so an absent required
        /// element stops the whole deserialization with an exception. Revision and library version
        /// are read here, while major, minor and build are set by the caller right after this
        /// returns.
        /// </summary>
        void DeserializeHeader(XDocument xDoc, BrinotiaProjectDTO projectDTO)
        {
            DeserializeSystemId(xDoc, projectDTO.HeaderDTO);
            DeserializeFirstName(xDoc, projectDTO.HeaderDTO);
            DeserializeLastName(xDoc, projectDTO.HeaderDTO);
            DeserializeStreet(xDoc, projectDTO.HeaderDTO);
            DeserializePostCode(xDoc, projectDTO.HeaderDTO);
            DeserializeCity(xDoc, projectDTO.HeaderDTO);
            DeserializeCountryIndex(xDoc, projectDTO.HeaderDTO);
            DeserializeLongitude(xDoc, projectDTO.HeaderDTO);
            DeserializeLatitude(xDoc, projectDTO.HeaderDTO);
            DeserializeSecurityPhone(xDoc, projectDTO.HeaderDTO);
            DeserializeUser1Phone(xDoc, projectDTO.HeaderDTO);
            DeserializeUser2Phone(xDoc, projectDTO.HeaderDTO);
            DeserializeUser3Phone(xDoc, projectDTO.HeaderDTO);
            DeserializeUser4Phone(xDoc, projectDTO.HeaderDTO);
            DeserializeNotes(xDoc, projectDTO.HeaderDTO);
            DeserializeUTCTimeZone(xDoc, projectDTO.HeaderDTO);
            DeserializeIsSummerTimeUsed(xDoc, projectDTO.HeaderDTO);
            DeserializeTemperatureUnit(xDoc, projectDTO.HeaderDTO);
            DeserializeLengthUnit(xDoc, projectDTO.HeaderDTO);
            DeserializeUserEmail(xDoc, projectDTO.HeaderDTO);
            DeserializeBrinotiaServerAddress(xDoc, projectDTO.HeaderDTO);
            DeserializeInstallerFirstName(xDoc, projectDTO.HeaderDTO);
            DeserializeInstallerLastName(xDoc, projectDTO.HeaderDTO);
            DeserializeInstallerCompany(xDoc, projectDTO.HeaderDTO);
            DeserializeInstallerPhone(xDoc, projectDTO.HeaderDTO);
            DeserializeInstallerEmail(xDoc, projectDTO.HeaderDTO);
            projectDTO.HeaderDTO.VersionRevision = GetVersionRevision(xDoc);
            projectDTO.HeaderDTO.LibraryVersion = GetLibraryVersion(xDoc);
           
        }

        void DeserializeSystemId(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // SystemId is always a 12-byte array; IdByte elements beyond the twelfth are ignored
            // and missing ones leave trailing zeros, e.g. five IdBytes fill indexes 0 to 4 only.
            headerDTO.SystemId = new byte[12];
            var idBytes = xDoc.Root.XPathSelectElements("./Header/IdBytes/IdByte");
            int i = 0;
            foreach (XElement idByte in idBytes)
            {
                // byte.Parse throws OverflowException for values outside 0 to 255.
                headerDTO.SystemId[i++] = byte.Parse(idByte.Value);
                if (i >= headerDTO.SystemId.Length)
                    break;
            }
        }

        void DeserializeFirstName(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // The plain text fields below all require their element; XPathSelectElement returns
            // null for an absent one, and reading .Value then throws NullReferenceException.
            headerDTO.FirstName = xDoc.Root.XPathSelectElement("./Header/FirstName").Value;
        }

        void DeserializeLastName(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.LastName = xDoc.Root.XPathSelectElement("./Header/LastName").Value;
        }

        void DeserializeStreet(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.Street = xDoc.Root.XPathSelectElement("./Header/Street").Value;
        }

        void DeserializePostCode(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.PostCode = xDoc.Root.XPathSelectElement("./Header/PostCode").Value;
        }

        void DeserializeCity(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.City = xDoc.Root.XPathSelectElement("./Header/City").Value;
        }
        void DeserializeCountryIndex(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // The country index is stored as two bytes and rebuilt as lo combined with hi shifted
            // left by 8, e.g. Lo 49 and Hi 1 give 49 | 256 = 305.
            string lo = xDoc.Root.XPathSelectElement("./Header/CountryIndex/Lo").Value;
            string hi = xDoc.Root.XPathSelectElement("./Header/CountryIndex/Hi").Value;
            headerDTO.Country = int.Parse(lo) | (int.Parse(hi) << 8);
        }

        void DeserializeLatitude(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // Parsed with the invariant culture, so a decimal point is expected whatever the
            // machine's locale, e.g. "50.06" rather than "50,06".
            string lat = xDoc.Root.XPathSelectElement("./Header/Latitude").Value;
            headerDTO.Latitude = float.Parse(lat, CultureInfo.InvariantCulture.NumberFormat);
        }

        void DeserializeLongitude(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            string lat = xDoc.Root.XPathSelectElement("./Header/Longitude").Value;
            headerDTO.Longitude = float.Parse(lat, CultureInfo.InvariantCulture.NumberFormat);
        }

        void DeserializeSecurityPhone(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // The phone slots below all use DeserializeUser; each passes the DTO's existing user
            // object, which is filled in place.
            DeserializeUser(xDoc, headerDTO.SecurityPhone, "SecurityPhone");
        }
        void DeserializeUser1Phone(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            DeserializeUser(xDoc, headerDTO.User1Phone, "User1Phone");
        }
        void DeserializeUser2Phone(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            DeserializeUser(xDoc, headerDTO.User2Phone, "User2Phone");
        }
        void DeserializeUser3Phone(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            DeserializeUser(xDoc, headerDTO.User3Phone, "User3Phone");
        }
        void DeserializeUser4Phone(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            DeserializeUser(xDoc, headerDTO.User4Phone, "User4Phone");
        }
        /// <summary>
        /// Leaves the user untouched when the PhoneNr element is absent. Otherwise the name becomes
        /// empty when missing or whitespace. The number is normalized: plus becomes 00, spaces,
        /// dashes and dots are removed, the result is cut to 19 characters, and anything not made
        /// only of digits becomes empty. Example: "+49 30-12.34" becomes "0049 30-12.34" and then
        /// "0049301234", which passes the digit check.
        /// </summary>
        void DeserializeUser(XDocument xDoc, BrinotiaUserDTO user, string tag)
        {
            XElement phone = xDoc.Root.XPathSelectElement("./Header/" + tag + "/PhoneNr");
            XElement name = xDoc.Root.XPathSelectElement("./Header/" + tag + "/Name");

            if (phone != null)
            {
                string name_ = string.Empty;
                if (name != null && !string.IsNullOrWhiteSpace(name.Value))
                {
                    name_ = name.Value;
                }
                string phone_ = phone.Value;

                if (phone_ != null)
                {
                    phone_ = phone_
                    .Replace("+", "00")
                    .Replace(" ", "")
                    .Replace("-", "")
                    .Replace(".", "");
                    // Truncation comes before the digit check, so only the first 19 characters are
                    // tested; an empty result fails the check because the pattern needs at least
                    // one digit.
                    if (phone_.Length > 19)
                        phone_ = phone_.Substring(0, 19);
                    if (!Regex.IsMatch(phone_,"^[0-9]+$"))
                        phone_ = "";
                }
                user.Name = name_;
                user.Number = phone_;
            }
        }


        void DeserializeNotes(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // Each Note must contain Date and Text children; the date is kept as raw text and is
            // not parsed.
            IEnumerable<XElement> notes = xDoc.Root.XPathSelectElements("./Header/Notes/Note");
            if (notes != null)
            {
                foreach (XElement element in notes)
                {
                    string dateString = element.XPathSelectElement("./Date").Value;
                    string textString = element.XPathSelectElement("./Text").Value;

                    if (dateString != null && textString!=null)
                    {
                        headerDTO.Notes.Add(new BrinotiaNoteDTO { Date = dateString,Text = textString });
                    }
                }
            }
        }

        void DeserializeUTCTimeZone(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // The stored number is used as a position in the list from
            // TimeZoneInfo.GetSystemTimeZones, e.g. 3 selects the fourth zone returned. Because
            // that list comes from the zones known on the current machine, the same number can
            // select a different zone elsewhere. A number past the end of the list leaves UTCZone
            // unchanged.
            string UTCHashCode = xDoc.Root.XPathSelectElement("./Header/UTCTimeZoneHashCode").Value;
            int hashCode = int.Parse(UTCHashCode);
            int index = 0;
            foreach (TimeZoneInfo zoneInfo in TimeZoneInfo.GetSystemTimeZones())
            {
                if (hashCode == index)
                {
                    headerDTO.UTCZone = zoneInfo;
                    break;
                }
                index++;
            }
        }


        void DeserializeIsSummerTimeUsed(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // bool.Parse accepts "True" or "False" in any letter case and throws on anything else.
            string isSummerString = xDoc.Root.XPathSelectElement("./Header/IsSummerTimeUsed").Value;
            headerDTO.IsSummerTimeUsed = bool.Parse(isSummerString);
        }

        void DeserializeTemperatureUnit(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            string unitString = xDoc.Root.XPathSelectElement("./Header/TemperatureUnit").Value;
            // Enum.Parse accepts a case-sensitive member name or a numeric string, and throws on
            // other text.
            headerDTO.TemperatureUnit = (TemperatureUnits)Enum.Parse(typeof(TemperatureUnits), unitString);

        }
        void DeserializeLengthUnit(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // The element is looked up under the tag LenghtUnit exactly as spelled here, so files
            // must use that spelling.
            string unitString = xDoc.Root.XPathSelectElement("./Header/LenghtUnit").Value;
            headerDTO.LengthUnit = (LengthUnits)Enum.Parse(typeof(LengthUnits), unitString);
        }
        void DeserializeUserEmail(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.Email = xDoc.Root.XPathSelectElement("./Header/UserEmail").Value;
        }
        void DeserializeBrinotiaServerAddress(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.BrinotiaServerAddress = xDoc.Root.XPathSelectElement("./Header/BrinotiaServerAddress").Value;
        }

        void DeserializeInstallerFirstName(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.InstallerFirstName = xDoc.Root.XPathSelectElement("./Header/InstallerFirstName").Value;
        }
        void DeserializeInstallerLastName(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.InstallerLastName = xDoc.Root.XPathSelectElement("./Header/InstallerLastName").Value;
        }
        void DeserializeInstallerCompany(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.InstallerCompany = xDoc.Root.XPathSelectElement("./Header/InstallerCompany").Value;
        }
        void DeserializeInstallerPhone(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            // The installer phone is cleaned, truncated and checked for digits the same way as the
            // user phones.
            DeserializeUser(xDoc, headerDTO.InstallerPhone, "InstallerPhone");
        }
        void DeserializeInstallerEmail(XDocument xDoc, BrinotiaRomHeaderDTO headerDTO)
        {
            headerDTO.InstallerEmail = xDoc.Root.XPathSelectElement("./Header/InstallerEmail").Value;
        }
        /// <summary>
        /// Dispatches on the local tag name only, so namespaces are ignored and tags that match no
        /// branch are skipped silently. Each handler adds its DTO to RomElementDTOs under the
        /// element's ObjectId.
        /// </summary>
        void DeserializeElement(XElement el, BrinotiaProjectDTO projectDTO)
        {
            if (el.Name.LocalName.Equals("Floor"))
            {
                this.DeserializeFloor(el, projectDTO);
            }
            if (el.Name.LocalName.Equals("Room"))
            {
                this.DeserializeRoom(el, projectDTO);
            }
            if (el.Name.LocalName.Equals("MemCellInVEProperties"))
            {
                this.DeserializeMemCellInVEProperties(el, projectDTO);
            }
            if (el.Name.LocalName.Equals("UserSettingsDisplay"))
            {
                this.DeserializeUserSettingsDisplay(el, projectDTO);
            }
            if (el.Name.LocalName.Equals("VEDescriptionDisplay"))
            {
                this.DeserializeVEDescriptionDisplay(el, projectDTO);
            }
            if (el.Name.LocalName.Equals("VectorElement"))
            {
                this.DeserializeVectorElement(el, projectDTO);
            }
        }

        /// <summary>
        /// Reads the pre-2 layout, where the class is stored as TypeNumber and Preset and Tag must
        /// fit in a byte. This layout carries no protocol, so one is derived from the class number.
        /// </summary>
        void DeserializeStandardRomHeaderBefore2(XNode el, StandardRomObjectPropertiesDTO standardRomHeader)
        {
            standardRomHeader.Class = int.Parse(el.XPathSelectElement("./StandardRomObjectProperties/TypeNumber").Value);
            standardRomHeader.ObjectId = int.Parse(el.XPathSelectElement("./StandardRomObjectProperties/ObjectId").Value);
            standardRomHeader.ParentId = int.Parse(el.XPathSelectElement("./StandardRomObjectProperties/ParentId").Value);
            standardRomHeader.PosX = short.Parse(el.XPathSelectElement("./StandardRomObjectProperties/PosX").Value);
            standardRomHeader.PosY = short.Parse(el.XPathSelectElement("./StandardRomObjectProperties/PosY").Value);
            standardRomHeader.Preset = byte.Parse(el.XPathSelectElement("./StandardRomObjectProperties/Preset").Value);
            standardRomHeader.Tag = byte.Parse(el.XPathSelectElement("./StandardRomObjectProperties/Tag").Value);
            // For the three display classes the ParentObjectId child overrides ParentId and is
            // required here, whereas the current layout treats it as optional.
            if (standardRomHeader.Class == Consts.UserSettingsDisplayVEPropertiesTypeNumber || standardRomHeader.Class == Consts.VEDescriptionDisplayVEPropertiesTypeNumber
                || standardRomHeader.Class == Consts.MemCellInVEPropertiesTypeNumber) // the memory cell display too, for anchors migrated from v1.2.2 to 1.2.3
            {
                standardRomHeader.ParentId = int.Parse(el.XPathSelectElement("./ParentObjectId").Value);
            }
            // The range test comes first, so any class number from 4 to 255 is treated as Klf200,
            // with its ObjectId reused as NodeID. Examples: class 10 gives Klf200, class 751 gives
            // Aldadex, class 952 gives Klf200 without a NodeID, and class 2 falls through to
            // Feedback.
            if ((standardRomHeader.Class >= 0x04) && (standardRomHeader.Class <= 0xFF))
            {
                standardRomHeader.Protocol = VEProtocol.Klf200;
                standardRomHeader.NodeID = standardRomHeader.ObjectId;
            }

            else if (standardRomHeader.Class == Consts.MobileDisplayPropertiesTypeNumber)
            {
                standardRomHeader.Protocol = VEProtocol.Velux;
            }
            else if (standardRomHeader.Class == 750 || standardRomHeader.Class == 751)
            {
                standardRomHeader.Protocol = VEProtocol.Aldadex;
            }

            else if (standardRomHeader.Class == 952 || standardRomHeader.Class == 752)
            {
                standardRomHeader.Protocol = VEProtocol.Klf200;
            }
            else
            {
                standardRomHeader.Protocol = VEProtocol.Feedback;
            }

        }
        /// <summary>
        /// Returns early into the pre-2 reader when Before2Version is set. In the current layout
        /// the protocol is read as text and parsed by MemCellHelper.ParseProtocol, but a mobile
        /// display class always ends up as Velux whatever the text says.
        /// </summary>
        void DeserializeStandardRomHeader(XNode el, StandardRomObjectPropertiesDTO standardRomHeader)
        {
            if (this.Before2Version)
            {
                this.DeserializeStandardRomHeaderBefore2(el, standardRomHeader);
                return;
            }
            standardRomHeader.Protocol = WELLERO.Helpers.MemCellHelper.ParseProtocol(el.XPathSelectElement("./StandardRomObjectProperties/Protocol").Value);
            standardRomHeader.Class = int.Parse(el.XPathSelectElement("./StandardRomObjectProperties/Class").Value);
            if(standardRomHeader.Class == Consts.MobileDisplayPropertiesTypeNumber)
            {
                standardRomHeader.Protocol = VEProtocol.Velux;
            }
            // RouterID, NetworkID, ObjectId and ParentId are required integers; a missing element
            // or non-numeric text throws out of the whole project read.
            standardRomHeader.RouterID = int.Parse(el.XPathSelectElement("./StandardRomObjectProperties/RouterID").Value);
            standardRomHeader.NetworkID = int.Parse(el.XPathSelectElement("./StandardRomObjectProperties/NetworkID").Value);
            standardRomHeader.ObjectId = int.Parse(el.XPathSelectElement("./StandardRomObjectProperties/ObjectId").Value);
            standardRomHeader.ParentId = int.Parse(el.XPathSelectElement("./StandardRomObjectProperties/ParentId").Value);
            if (standardRomHeader.Class == Consts.UserSettingsDisplayVEPropertiesTypeNumber || standardRomHeader.Class == Consts.VEDescriptionDisplayVEPropertiesTypeNumber
                || standardRomHeader.Class == Consts.MemCellInVEPropertiesTypeNumber) // the memory cell display too, for anchors migrated from v1.2.2 to 1.2.3
            {
                // ParentObjectId is optional in this layout. When present it replaces ParentId;
                // when it fails to parse, the exception is swallowed and the value from
                // StandardRomObjectProperties stays.
                try
                {
                    var _parentIdFromOldgen = el.XPathSelectElement("./ParentObjectId");
                    if (_parentIdFromOldgen != null)
                    {
                        standardRomHeader.ParentId = int.Parse(_parentIdFromOldgen.Value);
                    }
                }
                catch (Exception)
                {
                }
                
            }
            standardRomHeader.PosX = short.Parse(el.XPathSelectElement("./StandardRomObjectProperties/PosX").Value);
            standardRomHeader.PosY = short.Parse(el.XPathSelectElement("./StandardRomObjectProperties/PosY").Value);
            // Preset and Tag are parsed as short here, so values up to 32767 are accepted, while
            // the pre-2 reader limits them to a byte.
            standardRomHeader.Preset = short.Parse(el.XPathSelectElement("./StandardRomObjectProperties/Preset").Value);
            standardRomHeader.Tag = short.Parse(el.XPathSelectElement("./StandardRomObjectProperties/Tag").Value);

            try
            {
                // A missing Rotate element or unparsable text lands in the catch and gives 0.
                standardRomHeader.Rotate = int.Parse(el.XPathSelectElement("./StandardRomObjectProperties/Rotate").Value);
            }
            catch (Exception)
            {
                standardRomHeader.Rotate = 0;
            }

            // NodeID stays a string for Velux and becomes a boxed int for every other protocol,
            // e.g. "A1" under Velux stays "A1" while "17" under Klf200 becomes the int 17. When
            // the text is empty, Klf200 falls back to the ObjectId and other protocols leave
            // NodeID as it was.
            string nodeIdStr = el.XPathSelectElement("./StandardRomObjectProperties/NodeID").Value;
            if ( (nodeIdStr != null) && (nodeIdStr != String.Empty) )
            {
                standardRomHeader.NodeID = standardRomHeader.Protocol == VEProtocol.Velux ? nodeIdStr : (object)int.Parse(nodeIdStr);
            }
            else if (standardRomHeader.Protocol == VEProtocol.Klf200)
            {
                standardRomHeader.NodeID = standardRomHeader.ObjectId;
            }
        }


        /// <summary>
        /// Reads the shared header, the name and the visibility flag; a floor without
        /// IsVisibleOnRemoteControl counts as visible.
        /// </summary>
        void DeserializeFloor(XNode el, BrinotiaProjectDTO projectDTO)
        {
            BrinotiaFloorDTO floorDTO = new BrinotiaFloorDTO();
            this.DeserializeStandardRomHeader(el, floorDTO.StandardRomObjectPropertiesDTO);
            floorDTO.Name = el.XPathSelectElement("./Name").Value;

            var xVisible = el.XPathSelectElement("./IsVisibleOnRemoteControl");
            if( xVisible != null )
            {
                floorDTO.IsVisibleOnRemoteControl = bool.Parse(xVisible.Value);
            }
            else
            {
                floorDTO.IsVisibleOnRemoteControl = true;
            }

            projectDTO.RomElementDTOs.Add(floorDTO.StandardRomObjectPropertiesDTO.ObjectId, floorDTO);
        }

        /// <summary>
        /// Vertices are stored as "x;y" pairs and parsed with the invariant culture, e.g. "12.5;
        /// 40" gives Point(12.5, 40) after trimming; text without a semicolon throws
        /// IndexOutOfRangeException on the second coordinate.
        /// </summary>
        void DeserializeRoom(XNode el, BrinotiaProjectDTO projectDTO)
        {
            BrinotiaRoomDTO roomDTO = new BrinotiaRoomDTO();
            this.DeserializeStandardRomHeader(el, roomDTO.StandardRomObjectPropertiesDTO);
            roomDTO.Name = el.XPathSelectElement("./Name").Value;
            roomDTO.NameTranslationX = short.Parse(el.XPathSelectElement("./NameTranslationX").Value);
            roomDTO.NameTranslationY = short.Parse(el.XPathSelectElement("./NameTranslationY").Value);
            List<Point> vertices = new List<Point>();
            IEnumerable<XElement> vertexs = el.XPathSelectElements("./Vertices/Vertex");
            foreach (XElement vertex in vertexs)
            {
                var XMLString = vertex.Value;
                string[] cordinates = XMLString.Split(';');
                double x = double.Parse(cordinates[0].Trim(), CultureInfo.InvariantCulture.NumberFormat);
                double y = double.Parse(cordinates[1].Trim(), CultureInfo.InvariantCulture.NumberFormat);
                vertices.Add(new Point(x, y));
            }
            roomDTO.Vertices = vertices.ToArray();
            projectDTO.RomElementDTOs.Add(roomDTO.StandardRomObjectPropertiesDTO.ObjectId, roomDTO);
        }

        /// <summary>
        /// MemCellType must parse as a MemCellType member, or the read throws.
        /// </summary>
        void DeserializeMemCellInVEProperties(XNode el, BrinotiaProjectDTO projectDTO)
        {
            BrinotiaMemCellInVEPropertiesDTO memCellInVE = new BrinotiaMemCellInVEPropertiesDTO();
            DeserializeStandardRomHeader(el, memCellInVE.StandardRomObjectPropertiesDTO);
            memCellInVE.MemCellName = el.XPathSelectElement("./MemCellName").Value;
            memCellInVE.MemCellType = (MemCellType)Enum.Parse(typeof(MemCellType), el.XPathSelectElement("./MemCellType").Value);
            memCellInVE.TextBeforeValue = el.XPathSelectElement("./TextBeforeValue").Value;
            memCellInVE.TextAfterValue = el.XPathSelectElement("./TextAfterValue").Value;
            // The font size starts at the default and is replaced only by a stored value within
            // DisplayMinFontSize to DisplayMaxFontSize inclusive. A value outside that range keeps
            // the default instead of being clamped, while non-numeric text throws.
            memCellInVE.TextFontSize = Consts.DisplayDefaultFontSize;// default value
            XElement fontSize = el.XPathSelectElement("./TextFontSize");
            if ( fontSize != null)
            {
                int s = int.Parse(fontSize.Value);
                if( ( s >= Consts.DisplayMinFontSize) && (s <= Consts.DisplayMaxFontSize) )
                    memCellInVE.TextFontSize = s;
            }
            projectDTO.RomElementDTOs.Add(memCellInVE.StandardRomObjectPropertiesDTO.ObjectId, memCellInVE);
        }

        /// <summary>
        /// This display carries nothing beyond the shared header.
        /// </summary>
        void DeserializeUserSettingsDisplay(XNode el, BrinotiaProjectDTO projectDTO)
        {
            BrinotiaUserSettingsDisplayDTO usDispDto = new BrinotiaUserSettingsDisplayDTO();
            DeserializeStandardRomHeader(el, usDispDto.StandardRomObjectPropertiesDTO);
            projectDTO.RomElementDTOs.Add(usDispDto.StandardRomObjectPropertiesDTO.ObjectId, usDispDto);
        }

        void DeserializeVEDescriptionDisplay(XNode el, BrinotiaProjectDTO projectDTO)
        {
            BrinotiaVEDescriptionDisplayDTO veDispDto = new BrinotiaVEDescriptionDisplayDTO();
            DeserializeStandardRomHeader(el, veDispDto.StandardRomObjectPropertiesDTO);
            veDispDto.DescriptionText = el.XPathSelectElement("./DescriptionText").Value;
            // VisibleForUser is required and must be "true" or "false" in any letter case.
            veDispDto.VisibleForUser = bool.Parse(el.XPathSelectElement("./VisibleForUser").Value);
            projectDTO.RomElementDTOs.Add(veDispDto.StandardRomObjectPropertiesDTO.ObjectId, veDispDto);
        }

        /// <summary>
        /// Runs in the second pass, after all other elements are in RomElementDTOs. The grid size
        /// comes from RowCount and ColumnCount. Cell texts are keyed by CellIndex in a new
        /// dictionary, so two CellDescription entries with the same index throw ArgumentException
        /// from Dictionary.Add.
        /// </summary>
        void DeserializeMobileDisplayProperties(XNode el, BrinotiaProjectDTO projectDTO)
        {
            BrinotiaMobileDisplayDTO hmdp = new BrinotiaMobileDisplayDTO();
            DeserializeStandardRomHeader(el, hmdp.StandardRomObjectPropertiesDTO);
            hmdp.DescriptionText = el.XPathSelectElement("./DescriptionText").Value;
            hmdp.RowCount = int.Parse(el.XPathSelectElement("./RowCount").Value);
            hmdp.ColumnCount = int.Parse(el.XPathSelectElement("./ColumnCount").Value);

            IEnumerable<XElement> cellDescriptions = el.XPathSelectElements("./CellDescription");
            hmdp.CellDescriptions = new Dictionary<int, string>();
            foreach (XElement cellDescriptionElem in cellDescriptions)
            {
                int cellIndex = int.Parse(cellDescriptionElem.XPathSelectElement("./CellIndex").Value);
                string cellDescription = cellDescriptionElem.XPathSelectElement("./CellDescription").Value;
                hmdp.CellDescriptions.Add(cellIndex, cellDescription);
            }

            // attached VEs
            IEnumerable<XElement> attachedVes = el.XPathSelectElements("./CellAttachedVes");
            // Maps each cell index to a single VE object id, even though the XML may list several
            // per cell.
            hmdp.AttachedVeObjectIds = new Dictionary<int, int>();
            foreach (XElement oneElem in attachedVes)
            {
                int cellIndex = int.Parse(oneElem.XPathSelectElement("./CellIndex").Value);
                IEnumerable<XElement> veObjects = oneElem.XPathSelectElements("./VeObjectId");
                // potentiallt now only one VE can be attached, but it was decided the display shoul be able to show multiple
                // VEs ( though this funtionality was not implemented yet ) or at least there s a piece of code preparing
                // for future implementation, thus structure ( cellIndex -> list of VE ) instead of (cellIndex -> VE )
                foreach (XElement veObject in veObjects)
                {
                    // An id is kept only if that element was already read, and only the first such
                    // id per cell survives; e.g. a cell listing 10 (unknown), 12 and 14 (both
                    // known) ends up mapped to 12. Mobile displays are added in file order during
                    // this pass, so one display cannot reference another that comes later.
                    int veObjectId = int.Parse(veObject.Value);
                    if (projectDTO.RomElementDTOs.ContainsKey(veObjectId))
                    { // only attach existing VEs, avoid missing reference on suspiceous input
                        if (!hmdp.AttachedVeObjectIds.ContainsKey(cellIndex))
                        {
                            hmdp.AttachedVeObjectIds[cellIndex] = veObjectId;
                        }
                    }
                }
            }

            // The display itself is added last, so it cannot be attached to its own cells.
            projectDTO.RomElementDTOs.Add(hmdp.StandardRomObjectPropertiesDTO.ObjectId, hmdp);
        }

        /// <summary>
        /// Reads the shared header, the VE file name from Name, the stored and RAM mem cells, and
        /// then the connections in the format chosen by the header version. MemCells and
        /// Connections are replaced with new lists here, while RamMemCells is filled through the
        /// list the DTO already holds.
        /// </summary>
        void DeserializeVectorElement(XNode el, BrinotiaProjectDTO projectDTO)
        {
           
            BrinotiaVectorElementDTO veDTO = new BrinotiaVectorElementDTO();
            DeserializeStandardRomHeader(el, veDTO.StandardRomObjectPropertiesDTO);
            veDTO.VEFileName = el.XPathSelectElement("./Name").Value;
            veDTO.MemCells = new List<MemCellDTO>();
            veDTO.Connections = new List<ConnectionDTO>();
            IEnumerable<XElement> memCells = el.XPathSelectElements("./MemCells/MemCell");
            foreach (XElement memCell in memCells)
            {
                MemCellDTO memCellDto = new MemCellDTO();
                veDTO.MemCells.Add(memCellDto);
                memCellDto.CellName = memCell.XPathSelectElement("./CellName").Value;
                memCellDto.CellValue = memCell.XPathSelectElement("./CellValue").Value;
                // Uses the same per-part version gate as DeserializeUserSetting; when the gate
                // fails, SubType is not assigned here.
                if (projectDTO.HeaderDTO.VersionMajor >= 2 &&
                    projectDTO.HeaderDTO.VersionMinor >= 5 &&
                    projectDTO.HeaderDTO.VersionBuild > 0)
                {
                    WELLERO.Model.MemCellSubType subType;
                    Enum.TryParse<WELLERO.Model.MemCellSubType>(memCell.XPathSelectElement("./SubType")?.Value, out subType);
                    memCellDto.SubType = subType;
                }
            }
            // RAM cells use the same CellName, CellValue and SubType layout as the stored cells
            // but sit under RamMemCells.
            IEnumerable<XElement> memCellsRam = el.XPathSelectElements("./RamMemCells/MemCell");
            foreach (XElement memCell in memCellsRam)
            {
                MemCellDTO memCellDto = new MemCellDTO();
                veDTO.RamMemCells.Add(memCellDto);
                memCellDto.CellName = memCell.XPathSelectElement("./CellName").Value;
                memCellDto.CellValue = memCell.XPathSelectElement("./CellValue").Value;
                if (projectDTO.HeaderDTO.VersionMajor >= 2 &&
                    projectDTO.HeaderDTO.VersionMinor >= 5 &&
                    projectDTO.HeaderDTO.VersionBuild > 0)
                {
                    WELLERO.Model.MemCellSubType subType;
                    Enum.TryParse<WELLERO.Model.MemCellSubType>(memCell.XPathSelectElement("./SubType")?.Value, out subType);
                    memCellDto.SubType = subType;
                }
            }
            // The first branch compares only the minor number, then the revision is checked. For
            // example, header 2.3 reads the pre-2.4 layout whatever its revision, 2.4 with
            // revision 31 reads the pre-build-32 layout, and 2.5 with revision 40 reads the
            // current one.
            if ( projectDTO.HeaderDTO.VersionMinor < 4)
            {
                this.DeserializeConnectionsPriorVersion2point4(el,veDTO);
            }else if (projectDTO.HeaderDTO.VersionRevision < 32)
            {
                DeserializeConnectionsPriorBuild32(el, veDTO);
            }
            else
            {
                DeserializeConnections(el, veDTO);
            }
            // The VE is registered under its ObjectId after its connections are read; connection
            // TargetObjectIds are not checked against RomElementDTOs.
            projectDTO.RomElementDTOs.Add(veDTO.StandardRomObjectPropertiesDTO.ObjectId, veDTO);
        }

        /// <summary>
        /// Files of this age store only the source cell, target object and target cell. Line
        /// colour, name, thickness and anchor are therefore filled from CorrelationsManager
        /// defaults, and no line points are set.
        /// </summary>
        private void DeserializeConnectionsPriorVersion2point4(XNode el, BrinotiaVectorElementDTO veDTO)
        {
            var elements = el.XPathSelectElements("./Connections/Connection");
            foreach (XElement element in elements)
            {
                ConnectionDTO connectionDTO = new ConnectionDTO();
                veDTO.Connections.Add(connectionDTO);
                
                connectionDTO.SourceCellName = element.XPathSelectElement("./SourceCellName").Value;
                connectionDTO.TargetObjectId = int.Parse(element.XPathSelectElement("./TargetObjectId").Value);
                connectionDTO.TargetCellName = element.XPathSelectElement("./TargetCellName").Value;
                // apply default values that were before version 2.4
                connectionDTO.ColorLine = CorrelationsManager.LineDefaultColor;
                connectionDTO.Name = CorrelationsManager.LineDefaultLineDesciption;
                connectionDTO.ThicknessBrush = CorrelationsManager.LineDefaultLineThickness;
                connectionDTO.AnchorName = CorrelationsManager.AnchorLineDefaultLineDesciption;
                connectionDTO.PointConnection = null;
            }
        }
        /// <summary>
        /// Reads the three required link fields outside the try, so a missing one aborts the
        /// project read. Line styling uses the older tags ColorLine and ThicknessBrush. Any failure
        /// while reading styling falls back to CorrelationsManager defaults and is logged at Debug
        /// level.
        /// </summary>
        static void DeserializeConnectionsPriorBuild32(XNode el, BrinotiaVectorElementDTO veDTO)
        {
            var elements = el.XPathSelectElements("./Connections/Connection");
            foreach (XElement element in elements)
            {
                var connectionDTO = new ConnectionDTO();
                veDTO.Connections.Add(connectionDTO);
                connectionDTO.SourceCellName = element.XPathSelectElement("./SourceCellName").Value;
                connectionDTO.TargetObjectId = int.Parse(element.XPathSelectElement("./TargetObjectId").Value);
                connectionDTO.TargetCellName = element.XPathSelectElement("./TargetCellName").Value;
                try
                {
                    // The colour is stored as four comma-separated bytes in alpha, red, green,
                    // blue order, e.g. "255,0,128,0" gives an opaque colour with green 128.
                    string[] colorLine= element.XPathSelectElement("./ColorLine").Value.Split(',');
                    connectionDTO.ColorLine = Color.FromArgb (Byte.Parse(colorLine[0]), Byte.Parse(colorLine[1]), Byte.Parse(colorLine[2]), Byte.Parse(colorLine[3]));
                    connectionDTO.ThicknessBrush = Double.Parse(element.XPathSelectElement("./ThicknessBrush").Value); ;
                    connectionDTO.Name = element.XPathSelectElement("./Name").Value;
                    connectionDTO.AnchorName =Boolean.Parse( element.XPathSelectElement("./AnchorName").Value);
                    connectionDTO.FlagConnectionDesignatedChange = Boolean.Parse(element.XPathSelectElement("./FlagConnectionDesignatedChange").Value);
                    // Line points are read only when the flag is set; each "x;y" point is parsed
                    // with the invariant culture, e.g. "10.5;20" gives Point(10.5, 20).
                    if (connectionDTO.FlagConnectionDesignatedChange)
                    {
                        connectionDTO.PointConnection = new List<Point>();
                        var linePointElements = element.XPathSelectElements("./ConnectionLinePoints/ConnectionLinePoint");
                        foreach (XElement x in linePointElements)
                        {
                            var linePoint = x.Value;
                            string[] point = linePoint.Split(';');
                            double xPoint = double.Parse(point[0], System.Globalization.CultureInfo.InvariantCulture);
                            double yPoint = double.Parse(point[1], System.Globalization.CultureInfo.InvariantCulture);
                            Point p = new Point(xPoint, yPoint);
                            connectionDTO.PointConnection.Add(p);
                        }
                        // An empty point list is turned back into null and the flag is cleared, so
                        // callers see a straight line the same way whether or not the flag was
                        // stored.
                        if (connectionDTO.PointConnection.Count == 0)
                        {
                            connectionDTO.PointConnection = null;
                            // compatibility improvement. FCC flag was set true in builds < 48, where line is straight ( no Points defining the line)
                            // since build 48 on, the straight line doesnt have a FCC flag at all, and the line consists of only 2 points
                            connectionDTO.FlagConnectionDesignatedChange = false;
                        }
                    }
                    else
                    {
                        connectionDTO.PointConnection = null;
                        connectionDTO.FlagConnectionDesignatedChange = false;
                    }
                }
                catch (Exception e)
                {

                    // Fields set before the failure, such as a colour already parsed, are
                    // overwritten by the defaults below.
                    log4net.LogManager.GetLogger("CurrentAppFlowLog").Debug(e);
                    // default values for connections without light lines
                    connectionDTO.ColorLine = CorrelationsManager.LineDefaultColor;
                    connectionDTO.Name = CorrelationsManager.LineDefaultLineDesciption;
                    connectionDTO.ThicknessBrush = CorrelationsManager.LineDefaultLineThickness;
                    connectionDTO.AnchorName = CorrelationsManager.AnchorLineDefaultLineDesciption;
                    connectionDTO.PointConnection = null;
                }
            }
        }
        /// <summary>
        /// Current connection layout: the same required link fields, an optional IsRichConnection
        /// flag, and styling under the newer tags LineColor and BrushSize, with the same fallback
        /// to defaults on any failure.
        /// </summary>
        static void DeserializeConnections(XNode el, BrinotiaVectorElementDTO veDTO)
        {
            var elements = el.XPathSelectElements("./Connections/Connection");
            foreach (XElement element in elements)
            {
                var connectionDTO = new ConnectionDTO();
                veDTO.Connections.Add(connectionDTO);
                connectionDTO.SourceCellName = element.XPathSelectElement("./SourceCellName").Value;
                connectionDTO.TargetObjectId = int.Parse(element.XPathSelectElement("./TargetObjectId").Value);
                connectionDTO.TargetCellName = element.XPathSelectElement("./TargetCellName").Value;
                try
                {
                    // A missing or unparsable IsRichConnection gives false; the relative path
                    // without "./" still selects a direct child.
                    connectionDTO.IsRichConnection = Boolean.Parse(element.XPathSelectElement("IsRichConnection").Value);
                }
                catch (Exception)
                {
                    connectionDTO.IsRichConnection = false;
                }
                try
                {
                    // warning: may be different version than LightLineAdapter.LineColor
                    string[] colorLine= element.XPathSelectElement("./LineColor").Value.Split(',');
                    // Uses the same alpha, red, green, blue byte order as the older layout.
                    connectionDTO.ColorLine = Color.FromArgb (Byte.Parse(colorLine[0]), Byte.Parse(colorLine[1]), Byte.Parse(colorLine[2]), Byte.Parse(colorLine[3]));
                    connectionDTO.ThicknessBrush = Double.Parse(element.XPathSelectElement("./BrushSize").Value); ;// warning: may be different version than LightLineAdapter.ThicknessBrush
                    connectionDTO.Name = element.XPathSelectElement("./Name").Value;
                    connectionDTO.AnchorName =Boolean.Parse( element.XPathSelectElement("./AnchorName").Value);
                    connectionDTO.FlagConnectionDesignatedChange = Boolean.Parse(element.XPathSelectElement("./FlagConnectionDesignatedChange").Value);
                    if (connectionDTO.FlagConnectionDesignatedChange)
                    {
                        connectionDTO.PointConnection = new List<Point>();
                        var linePointElements = element.XPathSelectElements("./ConnectionLinePoints/ConnectionLinePoint");
                        foreach (XElement x in linePointElements)
                        {
                            
                            var linePoint = x.Value;
                            string[] point = linePoint.Split(';');
                            double xPoint = double.Parse(point[0], System.Globalization.CultureInfo.InvariantCulture);
                            double yPoint = double.Parse(point[1], System.Globalization.CultureInfo.InvariantCulture);
                            Point p = new Point(xPoint, yPoint);
                            connectionDTO.PointConnection.Add(p);
                        }
                        // As in the older layout, a flagged connection with no points is stored as
                        // a straight line: null points and the flag cleared.
                        if (connectionDTO.PointConnection.Count == 0)
                        {
                            connectionDTO.PointConnection = null;
                            connectionDTO.FlagConnectionDesignatedChange = false;
                        }
                    }
                    else
                    {
                        connectionDTO.PointConnection = null;
                        connectionDTO.FlagConnectionDesignatedChange = false;
                    }
                }
                catch (Exception e)
                {
                    // The catch also clears FlagConnectionDesignatedChange, so after any failure
                    // the connection never carries the flag without points.
                    log4net.LogManager.GetLogger("CurrentAppFlowLog").Debug(e);
                    // default values for connections without light lines
                    connectionDTO.ColorLine = CorrelationsManager.LineDefaultColor;
                    connectionDTO.Name = CorrelationsManager.LineDefaultLineDesciption;
                    connectionDTO.ThicknessBrush = CorrelationsManager.LineDefaultLineThickness;
                    connectionDTO.AnchorName = CorrelationsManager.AnchorLineDefaultLineDesciption;
                    connectionDTO.PointConnection = null;
                    connectionDTO.FlagConnectionDesignatedChange = false;
                }
            }
        }
    }
}
