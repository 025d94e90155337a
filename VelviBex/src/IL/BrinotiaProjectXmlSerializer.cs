/*
 * Builds an XDocument from a BrinotiaProjectDTO: SerializeBrinotiaProject creates a
 * BrinotiaProject root and appends a Header, UserSettings, ProjectElements and Security element,
 * in that order. The header is filled by a fixed sequence of Store* helpers that each append one
 * or more children, so the child order in the output follows the call order in SerializeHeader.
 * Each project element is dispatched by its runtime DTO type to a Serialize* method that writes a
 * shared StandardRomObjectProperties block first and then its type-specific children. Registered
 * extensions receive every finished VectorElement element and may add their own data. The last
 * built document is kept in XmlDoc, which every call replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Reflection;
using VelviBex.IL.Extensions;
using System.Windows;
using System.Globalization;

namespace VelviBex.IL
{
    /// <summary>
    /// An object of this class can be used to store a BrinotiaProject in a BrinotiaProject.config file.
    /// </summary>
    public class BrinotiaProjectXmlSerializer
    {
        /// <summary>
        /// Tag of the document root; public so code reading the file can look for the same name.
        /// </summary>
        public static readonly string RootName = "BrinotiaProject";
        
        /// <summary>
        /// Extensions are applied to every vector element in the order they were added; it is
        /// created as a List, which the cast in SerializeVectorElement relies on.
        /// </summary>
        private readonly IList<IBrinotiaProjectXmlSerializationExtension> iExtensions = new List<IBrinotiaProjectXmlSerializationExtension>();

        /// <summary>
        /// Builds a fresh document on each call and overwrites XmlDoc. project, its HeaderDTO and
        /// RomElementDTOs must be non-null, while UserSettingsDto may be null and then yields an
        /// empty UserSettings element.
        /// </summary>
        public XDocument SerializeBrinotiaProject(BrinotiaProjectDTO project)
        {
            XmlDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            XElement lRoot = new XElement(RootName);

            XElement lHeader = SerializeHeader(project.HeaderDTO);
            XElement lUserSettings = SerializeUserSettings(project.UserSettingsDto);
            XElement lRomObjects = new XElement("ProjectElements");

            // Only the value of each pair is written; the keys do not appear in the output.
            // Elements come out in the collection's enumeration order.
            foreach (var lRomObjectDTO in project.RomElementDTOs)
            {
                SerializeElement(lRomObjectDTO.Value, lRomObjects);
            }

            XElement lSecurity = new XElement("Security");

            // A new random key is drawn on every call, so two saves of the same project give
            // different Security text. The element value is the Base64 key, then "$$$", then
            // StringCipher.Encrypt's output for the JSON of project.Security, so a reader splits
            // at the first "$$$" to get the key back.
            String appKey = Convert.ToBase64String(StringCipher.Generate256BitsOfRandomEntropy());
            String securityJson = Newtonsoft.Json.JsonConvert.SerializeObject(project.Security);
            lSecurity.Value = appKey + "$$$" + StringCipher.Encrypt(securityJson, appKey);

            // These appends fix the root's child order: Header, UserSettings, ProjectElements,
            // Security.
            lRoot.Add(lHeader);
            lRoot.Add(lUserSettings);
            lRoot.Add(lRomObjects);
            lRoot.Add(lSecurity);

            XmlDoc.Add(lRoot);
            return XmlDoc;
        }

        /// <summary>
        /// Duplicates are not checked, so an extension added twice runs twice for each vector
        /// element.
        /// </summary>
        public void AddExtension(IBrinotiaProjectXmlSerializationExtension extension)
        {
            iExtensions.Add(extension);
        }

        /// <summary>
        /// After this call, vector elements are written without any extension output.
        /// </summary>
        public void RemoveAllExtensions()
        {
            iExtensions.Clear();
        }

        /// <summary>
        /// Shared instance state, reassigned at the start of each SerializeBrinotiaProject call and
        /// returned at its end.
        /// </summary>
        private XDocument XmlDoc { get; set; }

        /// <summary>
        /// Each Store* call appends its own children to header, so reordering these calls reorders
        /// the Header children in the file.
        /// </summary>
        private XElement SerializeHeader(BrinotiaRomHeaderDTO headerDTO)
        {
            XElement header = new XElement("Header");

            StoreVersionAndLibraryCode(header, headerDTO);
            StoreSystemId(header, headerDTO);
            StoreFirstName(header, headerDTO);
            StoreLastName(header, headerDTO);
            StoreStreet(header, headerDTO);
            StorePostCode(header, headerDTO);
            StoreCity(header, headerDTO);
            StoreCountryIndex(header, headerDTO);
            StoreLongitude(header, headerDTO);
            StoreLatitude(header, headerDTO);
            StoreSecurityPhone(header, headerDTO);
            StoreUser1Phone(header, headerDTO);
            StoreUser2Phone(header, headerDTO);
            StoreUser3Phone(header, headerDTO);
            StoreUser4Phone(header, headerDTO);
            StoreNotes(header, headerDTO);
            StoreUTCTimeZoneHashCode(header, headerDTO);
            StoreIsSummerTimeUsed(header, headerDTO);
            StoreTemperatureUnit(header, headerDTO);
            StoreLengthUnit(header, headerDTO);
            StoreUserEmail(header, headerDTO);   
            StoreBrinotiaServerAddress(header, headerDTO);   
            StoreInstallerFirstName(header, headerDTO);          
            StoreInstallerLastName(header, headerDTO);
            StoreInstallerCompany(header, headerDTO);
            StoreInstallerPhone(header, headerDTO);         
            StoreInstallerEmail(header, headerDTO);

            return header;
        }

        private XElement SerializeUserSettings(UserSettingsDTO settingsDTO)
        {
            XElement userSettings = new XElement("UserSettings");

            if (settingsDTO != null)
            {
                foreach (var userSetting in settingsDTO.UserSettings)
                {
                    SerializeUserSetting(userSetting, userSettings);
                }
            }

            return userSettings;
        }

        /// <summary>
        /// Each setting becomes a UserSetting element with ObjectId and VectorElementName
        /// attributes and one MemCell child per entry. Here the children are named Name and Value,
        /// unlike CellName and CellValue under VectorElement.
        /// </summary>
        private void SerializeUserSetting(UserSettingDTO settingDTO, XContainer container)
        {
            XElement userSetting = new XElement("UserSetting",
                                                 new XAttribute("ObjectId", settingDTO.ObjectId.ToString()),
                                                 new XAttribute("VectorElementName", settingDTO.VectorElementName));
            foreach (var memCell in settingDTO.Settings)
            {
                XElement memCellElement = new XElement("MemCell");
                memCellElement.Add(new XElement("Name", memCell.CellName));
                memCellElement.Add(new XElement("Value", memCell.CellValue));
                memCellElement.Add(new XElement("SubType", memCell.SubType));
                userSetting.Add(memCellElement);
            }

            container.Add(userSetting);
        }

        private void StoreVersionAndLibraryCode(XContainer headerElement, BrinotiaRomHeaderDTO headerDto)
        {
            // The version is read from the assembly running this code, not from the DTO, so the
            // file records the version of the program that wrote it.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            headerElement.Add(new XElement("VersionMajor", version.Major));            
            headerElement.Add(new XElement("VersionMinor", version.Minor));
            headerElement.Add(new XElement("VersionBuild", version.Build));
            headerElement.Add(new XElement("VersionRevision", version.Revision));

            // LibraryCode is always this literal, whereas LibraryVersion comes from the DTO.
            headerElement.Add(new XElement("LibraryCode", "STND"));
            headerElement.Add(new XElement("LibraryVersion", headerDto.LibraryVersion));
        }

        private void StoreSystemId(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            // Exactly twelve IdByte children are always written: a shorter SystemId is padded with
            // zeros, a longer one is cut to its first twelve bytes, and null gives twelve zeros.
            // For example, a 5-byte id writes its 5 values followed by 7 zeros.
            byte[] idBytes = new byte[12];
            
            Array.Clear(idBytes, 0, 12);

            if (headerDTO.SystemId != null)
            {
                for (int i = 0; i < 12 && i <headerDTO.SystemId.Length; ++i)
                {
                    idBytes[i] = headerDTO.SystemId[i];
                }
            }

            XElement bytesElement = new XElement("IdBytes");

            foreach (byte lByte in idBytes)
            {
                // Each byte is written as decimal text, so 255 becomes "255".
                bytesElement.Add(new XElement("IdByte",lByte));
            }

            headerElement.Add(bytesElement);
        }

        private void StoreFirstName(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {            
            headerElement.Add(new XElement("FirstName", headerDTO.FirstName));
        }

        private void StoreLastName(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("LastName", headerDTO.LastName));
        }

        private void StoreStreet(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("Street", headerDTO.Street));
        }

        private void StorePostCode(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {           
            headerElement.Add(new XElement("PostCode", headerDTO.PostCode));            
        }

        private void StoreCity(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("City", headerDTO.City));
        }

        /// <summary>
        /// Only the lower 16 bits of Country are kept, split into two bytes. For example, Country
        /// 0x0132 (306) gives Lo 0x32 (50) and Hi 0x01 (1); any bits above bit 15 are dropped.
        /// </summary>
        private void StoreCountryIndex(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            byte countryIndexLo = (byte)(headerDTO.Country & 0xFF);
            byte countryIndexHi = (byte)(headerDTO.Country >> 8 & 0xFF);

            XElement countryIndexElement = new XElement("CountryIndex");

            countryIndexElement.Add(new XElement("Lo", countryIndexLo));
            countryIndexElement.Add(new XElement("Hi", countryIndexHi));

            headerElement.Add(countryIndexElement);
        }

        private void StoreLongitude(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("Longitude", headerDTO.Longitude));
        }

        private void StoreLatitude(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("Latitude", headerDTO.Latitude));
        }

        /// <summary>
        /// All phone wrappers go through StorePhoneNumber, so each holds a Name and a PhoneNr
        /// child.
        /// </summary>
        private void StoreSecurityPhone(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            XElement phoneElement = new XElement("SecurityPhone");

            StorePhoneNumber(headerDTO.SecurityPhone, phoneElement);
            headerElement.Add(phoneElement);
        }

        private void StoreUser1Phone(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            XElement phoneElement = new XElement("User1Phone");

            StorePhoneNumber(headerDTO.User1Phone, phoneElement);
            headerElement.Add(phoneElement);
        }

        private void StoreUser2Phone(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            XElement phoneElement = new XElement("User2Phone");

            StorePhoneNumber(headerDTO.User2Phone, phoneElement);
            headerElement.Add(phoneElement);
        }

        private void StoreUser3Phone(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            XElement phoneElement = new XElement("User3Phone");

            StorePhoneNumber(headerDTO.User3Phone, phoneElement);
            headerElement.Add(phoneElement);
        }

        private void StoreUser4Phone(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            XElement phoneElement = new XElement("User4Phone");

            StorePhoneNumber(headerDTO.User4Phone, phoneElement);
            headerElement.Add(phoneElement);
        }

        /// <summary>
        /// The Notes element is always written, even when empty. A note whose Text or Date is null
        /// is skipped entirely, and Notes itself must not be null.
        /// </summary>
        private void StoreNotes(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            XElement notesElement = new XElement("Notes");

            foreach (var note in headerDTO.Notes)
            {
                string text = note.Text;
                string date = note.Date;

                if (text != null && date != null)
                {
                    XElement noteElement = new XElement("Note");
                    noteElement.Add(new XElement("Date", (date)));
                    noteElement.Add(new XElement("Text", (text)));

                    notesElement.Add(noteElement);
                }
            }

            headerElement.Add(notesElement);
        }

        /// <summary>
        /// The stored value is a position, not a hash: it is the index of headerDTO.UTCZone in
        /// TimeZoneInfo.GetSystemTimeZones() on the writing machine. If the zone is the third in
        /// that list, the value is 2; if no zone matches, the value equals the number of system
        /// zones.
        /// </summary>
        private void StoreUTCTimeZoneHashCode(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {            
                      
            int utcTimeZoneHashCode = 0;
            
            foreach (var sysTimeZone in TimeZoneInfo.GetSystemTimeZones())
            {
                if (sysTimeZone.Equals(headerDTO.UTCZone))
                {
                    break;
                }
                utcTimeZoneHashCode++;
            }

            headerElement.Add(new XElement("UTCTimeZoneHashCode", utcTimeZoneHashCode));
        }

        private void StoreIsSummerTimeUsed(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("IsSummerTimeUsed", headerDTO.IsSummerTimeUsed));
        }

        private void StoreTemperatureUnit(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("TemperatureUnit", headerDTO.TemperatureUnit));
        }

        private void StoreLengthUnit(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            // The tag is spelled "LenghtUnit", and readers must look for that exact name.
            headerElement.Add(new XElement("LenghtUnit", headerDTO.LengthUnit));
        }

        private void StoreUserEmail(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("UserEmail", headerDTO.Email));
        }

        private void StoreBrinotiaServerAddress(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("BrinotiaServerAddress", headerDTO.BrinotiaServerAddress));
        }

        private void StoreInstallerFirstName(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("InstallerFirstName", headerDTO.InstallerFirstName));
        }

        private void StoreInstallerLastName(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("InstallerLastName", headerDTO.InstallerLastName));
        }

        private void StoreInstallerCompany(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("InstallerCompany", headerDTO.InstallerCompany));
        }

        private void StoreInstallerPhone(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            XElement phoneElement = new XElement("InstallerPhone");

            StorePhoneNumber(headerDTO.InstallerPhone, phoneElement);
            headerElement.Add(phoneElement);
        }

        private void StoreInstallerEmail(XContainer headerElement, BrinotiaRomHeaderDTO headerDTO)
        {
            headerElement.Add(new XElement("InstallerEmail", headerDTO.InstallerEmail));
        }
        

        /// <summary>
        /// nameAndNumber must be non-null; a null Name or Number gives an empty child.
        /// </summary>
        private void StorePhoneNumber(BrinotiaUserDTO nameAndNumber, XContainer container)
        {
            container.Add(new XElement("Name", nameAndNumber.Name));         
            container.Add(new XElement("PhoneNr", nameAndNumber.Number));
        }
        

        /// <summary>
        /// The checks are independent ifs rather than else-ifs. A DTO that is an instance of
        /// several of these types gets one element per matching type, and a DTO of none of them
        /// adds nothing to container.
        /// </summary>
        private void SerializeElement(BrinotiaRomElementDTOBase elementDTO, XContainer container)
        {
            if (elementDTO is BrinotiaFloorDTO)
                SerializeFloor((BrinotiaFloorDTO)elementDTO, container);
            if (elementDTO is BrinotiaRoomDTO)
                SerializeRoom((BrinotiaRoomDTO)elementDTO, container);
            if (elementDTO is BrinotiaMemCellInVEPropertiesDTO)
                SerializeMemCellInVEProperties((BrinotiaMemCellInVEPropertiesDTO)elementDTO, container);
            if (elementDTO is BrinotiaUserSettingsDisplayDTO)
                SerializeUserSettingsDisplay((BrinotiaUserSettingsDisplayDTO)elementDTO, container);
            if (elementDTO is BrinotiaVEDescriptionDisplayDTO)
                SerializeVEDescriptionDisplay((BrinotiaVEDescriptionDisplayDTO)elementDTO, container);
            if (elementDTO is BrinotiaMobileDisplayDTO)
                SerializeMobileDisplayProperties((BrinotiaMobileDisplayDTO)elementDTO, container);
            if (elementDTO is BrinotiaVectorElementDTO)
                SerializeVectorElement((BrinotiaVectorElementDTO)elementDTO, container);
        }

        /// <summary>
        /// Every element type writes this block as its first child, so readers can expect
        /// StandardRomObjectProperties before the type-specific fields.
        /// </summary>
        private void SerializeStandardRomHeader(StandardRomObjectPropertiesDTO propDTO, XContainer container) 
        {
            XElement standardRomHeader = new XElement("StandardRomObjectProperties");

            standardRomHeader.Add(new XElement("Protocol", WELLERO.Helpers.MemCellHelper.GetProtocolValue(propDTO.Protocol)));
            standardRomHeader.Add(new XElement("Class", propDTO.Class));
            standardRomHeader.Add(new XElement("RouterID", propDTO.RouterID));// RouterID
            standardRomHeader.Add(new XElement("NetworkID", propDTO.NetworkID));// RouterID
            standardRomHeader.Add(new XElement("ObjectId", propDTO.ObjectId));
            standardRomHeader.Add(new XElement("ParentId", propDTO.ParentId));
            standardRomHeader.Add(new XElement("PosX", propDTO.PosX));
            standardRomHeader.Add(new XElement("PosY", propDTO.PosY));
            standardRomHeader.Add(new XElement("Preset", propDTO.Preset));
            standardRomHeader.Add(new XElement("Tag", propDTO.Tag));
            standardRomHeader.Add(new XElement("NodeID", propDTO.NodeID));
            standardRomHeader.Add(new XElement("Rotate", propDTO.Rotate));

            container.Add(standardRomHeader);
        }

        private void SerializeFloor(BrinotiaFloorDTO floorDTO, XContainer container)
        {
            XElement floor = new XElement("Floor");       
     
            SerializeStandardRomHeader(floorDTO.StandardRomObjectPropertiesDTO, floor);
            floor.Add(new XElement("Name", floorDTO.Name));
            floor.Add(new XElement("IsVisibleOnRemoteControl", floorDTO.IsVisibleOnRemoteControl));            

            container.Add(floor);
        }

        /// <summary>
        /// Vertices are written as "X;Y" with the invariant culture, so the point (12.5, 40)
        /// becomes "12.5;40" whatever the machine's culture.
        /// </summary>
        private void SerializeRoom(BrinotiaRoomDTO roomDTO, XContainer container)
        {
            XElement room = new XElement("Room");
            SerializeStandardRomHeader(roomDTO.StandardRomObjectPropertiesDTO, room);     
            room.Add(new XElement("Name", roomDTO.Name));
            room.Add(new XElement("NameTranslationX", roomDTO.NameTranslationX));
            room.Add(new XElement("NameTranslationY", roomDTO.NameTranslationY));           
            XElement vertices = new XElement("Vertices");
            foreach (var point in roomDTO.Vertices)
            {
                string pointX = point.X.ToString(CultureInfo.InvariantCulture);
                string pointY = point.Y.ToString(CultureInfo.InvariantCulture);
                vertices.Add(new XElement("Vertex", pointX + ";" + pointY));
            }
            room.Add(vertices);

            container.Add(room);
        }

        private void SerializeMemCellInVEProperties(BrinotiaMemCellInVEPropertiesDTO mcinveDTO, XContainer container)
        {
            XElement memCellInVeProperties = new XElement("MemCellInVEProperties");
            SerializeStandardRomHeader(mcinveDTO.StandardRomObjectPropertiesDTO, memCellInVeProperties);
            memCellInVeProperties.Add(new XElement("MemCellName", mcinveDTO.MemCellName));
            memCellInVeProperties.Add(new XElement("MemCellType", mcinveDTO.MemCellType));
            memCellInVeProperties.Add(new XElement("TextBeforeValue", mcinveDTO.TextBeforeValue));
            memCellInVeProperties.Add(new XElement("TextAfterValue", mcinveDTO.TextAfterValue));
            memCellInVeProperties.Add(new XElement("TextFontSize", mcinveDTO.TextFontSize));
            container.Add(memCellInVeProperties);
        }

        private void SerializeUserSettingsDisplay(BrinotiaUserSettingsDisplayDTO usdDTO, XContainer container)
        {
            XElement userSettingsDisplay = new XElement("UserSettingsDisplay");
            SerializeStandardRomHeader(usdDTO.StandardRomObjectPropertiesDTO, userSettingsDisplay);
            container.Add(userSettingsDisplay);
        }

        private void SerializeVEDescriptionDisplay(BrinotiaVEDescriptionDisplayDTO veDescDto, XContainer container)
        {
            XElement veDescriptionDisplay = new XElement("VEDescriptionDisplay");
            SerializeStandardRomHeader(veDescDto.StandardRomObjectPropertiesDTO, veDescriptionDisplay);
            veDescriptionDisplay.Add(new XElement("DescriptionText", veDescDto.DescriptionText));
            veDescriptionDisplay.Add(new XElement("VisibleForUser", veDescDto.VisibleForUser));
            container.Add(veDescriptionDisplay);
        }

        private void SerializeMobileDisplayProperties(BrinotiaMobileDisplayDTO mobileDisplayDto, XContainer container)
        {
            XElement mobileDisplayProperties = new XElement("MobileDisplayProperties");
            SerializeStandardRomHeader(mobileDisplayDto.StandardRomObjectPropertiesDTO, mobileDisplayProperties);
            mobileDisplayProperties.Add(new XElement("DescriptionText", mobileDisplayDto.DescriptionText));
            mobileDisplayProperties.Add(new XElement("RowCount", mobileDisplayDto.RowCount));
            mobileDisplayProperties.Add(new XElement("ColumnCount", mobileDisplayDto.ColumnCount));

            // One CellDescription element is written per key, containing a CellIndex and a nested
            // element that is also named CellDescription. The order follows the dictionary's key
            // enumeration.
            foreach (int cellIndex in mobileDisplayDto.CellDescriptions.Keys)
            {
                mobileDisplayProperties.Add(new XElement("CellDescription",
                                                        new XElement("CellIndex", cellIndex),
                                                        new XElement("CellDescription", mobileDisplayDto.CellDescriptions[cellIndex])
                                                        ));
            }

            // Each key gives a separate CellAttachedVes element that holds the cell index and the
            // attached object id.
            foreach (int cellIndex in mobileDisplayDto.AttachedVeObjectIds.Keys)
            {
                XElement attachedVeElement = new XElement("CellAttachedVes", new XElement("CellIndex", cellIndex));
                attachedVeElement.Add(new XElement("VeObjectId", mobileDisplayDto.AttachedVeObjectIds[cellIndex]));
                mobileDisplayProperties.Add(attachedVeElement);
            }

            container.Add(mobileDisplayProperties);
        }

        private void SerializeVectorElement(BrinotiaVectorElementDTO veDTO, XContainer container)
        {            
            XElement veEl = new XElement("VectorElement");            
            SerializeStandardRomHeader(veDTO.StandardRomObjectPropertiesDTO, veEl);
            // The file name is lowercased with the current culture before writing; VEFileName must
            // not be null.
            veEl.Add(new XElement("Name", veDTO.VEFileName.ToLower()));
            
            XElement memCells = new XElement("MemCells");
            foreach (var memCell in veDTO.MemCells)
            {
                XElement memCellElement = new XElement("MemCell");
                memCellElement.Add(new XElement("CellName", memCell.CellName));

                // Cell values may carry control characters (e.g. from binary combo values) that break XML output,
                // so such values are re-encoded and the offending characters stripped.
                {
                    // The value is rewritten on memCell itself, so after serialization the
                    // caller's DTO keeps the stripped value. Only these four characters trigger
                    // the rewrite and are removed; for example "A\x01B" is stored as "AB". Any
                    // other control character passes through unchanged.
                    if (memCell.CellValue.Contains("\x01") || memCell.CellValue.Contains("\0") || memCell.CellValue.Contains("\x05") || memCell.CellValue.Contains("\x19"))
                    {
                        byte[] unicodeBytes = Encoding.Unicode.GetBytes(memCell.CellValue);
                        memCell.CellValue = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Unicode, Encoding.UTF8, unicodeBytes));
                        memCell.CellValue = memCell.CellValue.Replace("\x01", "").Replace("\0", "").Replace("\x05", "").Replace("\x19", "");
                    }
                }

                memCellElement.Add(new XElement("CellValue", memCell.CellValue));
                memCellElement.Add(new XElement("SubType", memCell.SubType));
                memCells.Add(memCellElement);
            }
            XElement connections = new XElement("Connections");
            foreach (var conn in veDTO.Connections)
            {
                XElement connection = new XElement("Connection");
                connection.Add(new XElement("SourceCellName", conn.SourceCellName));
                connection.Add(new XElement("TargetObjectId", conn.TargetObjectId));
                connection.Add(new XElement("TargetCellName", conn.TargetCellName));
                connection.Add(new XElement("IsRichConnection", conn.IsRichConnection));
                connection.Add(new XElement("FlagConnectionDesignatedChange", conn.FlagConnectionDesignatedChange));

                // Line points are written only when this flag is true; otherwise the Connection
                // has no ConnectionLinePoints child.
                if (conn.FlagConnectionDesignatedChange)
                {
                    XElement connPoints = new XElement("ConnectionLinePoints");
                    foreach (var point in conn.PointConnection)
                    {
                        // The coordinates are formatted with the current culture and then have
                        // commas turned into dots, so 1,5 and 2 under a decimal-comma culture
                        // become "1.5;2".
                        var pointString = string.Join(";", point.X.ToString().Replace(',', '.'), point.Y.ToString().Replace(',', '.'));
                        connPoints.Add(new XElement("ConnectionLinePoint", pointString));
                    }
                    connection.Add(connPoints);
                }
                // The colour is written as decimal A,R,G,B, for example "255,0,128,255".
                connection.Add(new XElement("LineColor", string.Join(",", conn.ColorLine.A, conn.ColorLine.R, conn.ColorLine.G, conn.ColorLine.B)));
                connection.Add(new XElement("BrushSize", conn.ThicknessBrush));
                connection.Add(new XElement("Name", conn.Name));
                connection.Add(new XElement("AnchorName", conn.AnchorName));
                connections.Add(connection);
            }
            veEl.Add(memCells);
            veEl.Add(connections);
            
            // Extensions run after MemCells and Connections have been appended but before veEl
            // joins container, so each one sees the complete element and may add to it. They run
            // in registration order and only for vector elements.
            if (HasAtLeastOneExtension())
            {
                ((List<IBrinotiaProjectXmlSerializationExtension>)iExtensions).ForEach(extension => extension.ProcessVectorElementDto(veDTO, veEl));
            }
            
            container.Add(veEl);
        }
        
        /// <summary>
        /// Returns true only when at least one extension has been registered.
        /// </summary>
        private bool HasAtLeastOneExtension()
        {
            return iExtensions != null && iExtensions.Count > 0;
        }
    }
}
