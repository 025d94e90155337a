namespace VelviBex.IL
{
    using System;
    using System.Deployment.Internal;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.IO;

    using WELLERO.Model;
    using WELLERO.Helpers;
    using WELLERO.VectorSubElements;
    using VelviBex.Model;
    using VelviBex.Utils;
    using VelviBex.ViewModel.Dialogs;
    using global::Utils.Localisation;
    using Wintellect.PowerCollections;

    

    /// <summary>
    /// Serializes Brinotia project into ROM vector cell descriptors for Flash programming.
    /// </summary>
    public partial class BrinotiaProjectBinarySerializer
    {
        /// <summary>
        /// A rich connection held back until all elements are written. Its target address comes
        /// from ModbusRom, so it is only patched into the source cell's ROM slots by
        /// AddModbusConnections.
        /// </summary>
        private class ModbusConnectionDTO
        {
            /// <summary>
            /// AddModbusConnections matches this cell against each ModbusRom entry's realMemCell to
            /// find the target's address offset.
            /// </summary>
            public MEMCellData targetCell;
            public VEInVDProperties targetVe;
            /// <summary>
            /// Absolute RomVector index of the source cell. It is computed as the element's start
            /// offset plus the cell's ROM offset, and the low address byte goes here and the high
            /// byte at the next index.
            /// </summary>
            public int inpRomOffset;
            public ConnectionDTO conn;
        }
        /// <summary>
        /// Handed to Correlations.GenerateRAMVector each time SerializeBrinotiaProject runs.
        /// </summary>
        private List<DynamicRomEntry> dynamicRam = new List<DynamicRomEntry>();
        /// <summary>
        /// Filled by SerializeVectorElement for each rich connection, emptied at the start of each
        /// SerializeBrinotiaProject run, and consumed by AddModbusConnections.
        /// </summary>
        private List<ModbusConnectionDTO> modbusConnections = new List<ModbusConnectionDTO>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BrinotiaProjectBinarySerializer"/> class.
        /// </summary>
        public BrinotiaProjectBinarySerializer(CorrelationsManager correlations)
        {
            // A null manager is rejected here, because every run needs it for the RAM index table,
            // the RAM vector size and the lookup from object id to vector element.
            this.Correlations = correlations ?? throw new ArgumentNullException("correlations");
            // ModbusRom is not created here, so it reads as null until SerializeBrinotiaProject
            // has run at least once.
            this.DynamicRom = new List<DynamicRomEntry>();
        }

        /// <summary>
        /// Serializes Brinotia project into ROM vector cell descriptors for Flash programming.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>ROM vector cell descriptors.</returns>
        public MemoryVectorCellDescriptor[] SerializeBrinotiaProject(BrinotiaProjectDTO project)
        {
            // A fresh array of Consts.ROMVectorSize slots is built on every run. A slot that no
            // serializer writes stays null, which the trimming loop below treats as unused and the
            // byte-array path turns into a zero byte.
            this.RomVector = new MemoryVectorCellDescriptor[Consts.ROMVectorSize];
            for (int i = 0; i < RomVector.Length; i++)
                RomVector[i] = null;

            // HeaderDTO has to be set before SerializeHeader, because every header Fill method and
            // every UTF-8 count property reads the header through this property.
            this.HeaderDTO = project.HeaderDTO;

            // Generate RAM index table
            // Warning! We shouldn't fill RAMIndexTable after FillRamVector since Ram vector indices reqire RAMIndexTable
            this.RamIndexTable = this.Correlations.GenerateRAMIndexTable();
            var ramVector = Correlations.GenerateRAMVector(dynamicRam);

            // This list starts empty on every run. AddModbusConnections looks up rich-connection
            // targets in it, and GenerateModbusRomTableForRemoreControl returns it.
            ModbusRom = new List<DynamicRomEntry>();
            // Clearing prevents rich connections from an earlier run, with offsets into the old
            // array, from being patched into this one.
            modbusConnections.Clear();
            // The header starts at offset 0. SerializeHeader returns the full header block size,
            // not the number of bytes it wrote, so the first element lands right after that block.
            int offset = 0;

            // Serialize BrinotiaProjectHeaderDTO
            offset += SerializeHeader(offset, project);

            // Serialize floors/rooms/mobiles/vector elements.
            foreach (KeyValuePair<int, BrinotiaRomElementDTOBase> kvp in project.RomElementDTOs)
            {
                // An element that IsWritableToRomObject rejects takes no ROM space, and the next
                // element starts at the same offset.
                BrinotiaRomElementDTOBase dto = kvp.Value;
                if (!CorrelationsManager.IsWritableToRomObject(dto))
                    continue;
                // The value added is the size the element serializer declares. Any slots inside
                // that span that were never written remain null.
                offset += SerializeElement(dto, offset);
            }            

            // Add modbus connections
            AddModbusConnections();

            int romVectorRealSize = 0;
            // The loop scans backwards for the last non-null slot. For example, if slot 1500 is
            // the last one written, the real size is 1501 and every trailing null slot is dropped,
            // while null gaps before it are kept.
            for (int i = RomVector.Length - 1; i >= 0; i--)
            {
                if (RomVector[i] != null)
                {
                    romVectorRealSize = i + 1;
                    break;
                }
            }

            // Only references are copied, so realRomVector shares its descriptor objects with
            // RomVector.
            MemoryVectorCellDescriptor[] realRomVector = new MemoryVectorCellDescriptor[romVectorRealSize];
            for (int i = 0; i < romVectorRealSize; i++)
            {
                realRomVector[i] = RomVector[i];
            }

        	// Every exception raised while building or writing the text dump is swallowed, so a
        	// failed dump never changes the returned vector or stops serialization.
        	try
        	{
	            // The dump has one line per slot, in the form "rom[i]=value //description". A null
	            // slot inside the trimmed range is printed as 0.
	            StringBuilder sb = new StringBuilder();
	            for (int i = 0; i < realRomVector.Length; i++)
	            {
	                var item = realRomVector[i];
	                string line = "";
	                if(item == null)
	                    line = string.Format("rom[{0}]=0 //null", i);
	                else
	                    line = string.Format("rom[{0}]={1} //{2}", i, item.Value, item.Description);
	                sb.AppendLine(line);
	            }
	             
	            // The Personal special folder is the user's documents folder. The path is joined
	            // with a backslash, and each run overwrites romDump_modbus.txt because
	            // StreamWriter opens the file without appending.
	            string romDumpPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
	            
                // write the string version of project
	            using (StreamWriter outfile = new StreamWriter(romDumpPath + @"\romDump_modbus.txt"))
	            {
	                outfile.Write(sb.ToString());
                }
        	}
        	catch (Exception)
        	{
        		
        	}

            // The result holds descriptors and not bytes; DynamicRom strings are appended only by
            // SerializeBrinotiaProjectAsByteArray.
            return realRomVector;
        }

       

        /// <summary>
        /// For each deferred rich connection, the target's address offset is taken from ModbusRom
        /// and written little-endian into the two source slots. The slot descriptors get the new
        /// values and extra description text.
        /// </summary>
        private void AddModbusConnections()
        {
            foreach (ModbusConnectionDTO item in modbusConnections)
            {
                int inpRomOffset = item.inpRomOffset;
                ConnectionDTO conn = item.conn;
                MEMCellData p = item.targetCell;

                // Single throws InvalidOperationException if ModbusRom has no entry for the target
                // cell or more than one.
                int dynAddress = ModbusRom.Single(index=>index.realMemCell == p).addressOffset;
                // Only the low 16 bits of the address are stored. For example, 0x1234 becomes a
                // low byte of 0x34 and a high byte of 0x12, and any bits above 0xFFFF are lost.
                var mbLo = (byte)(dynAddress & 0xff);
                var mbHi = (byte)((dynAddress >> 8) & 0xff);

                // fill modbus setup
                if (RomVector[inpRomOffset] == null)
                    RomVector[inpRomOffset] = new MemoryVectorCellDescriptor();

                // A slot already written by a cell serializer keeps its descriptor: the value is
                // replaced, and the connection text is appended to its existing description.
                RomVector[inpRomOffset].Value = mbLo;
                RomVector[inpRomOffset].Description += string.Format("ConnectionModbus_On_{0}_{1}", conn.TargetObjectId, conn.TargetCellName);

                if (RomVector[inpRomOffset + 1] == null)
                    RomVector[inpRomOffset + 1] = new MemoryVectorCellDescriptor();

                // The high byte always goes into the slot right after the low byte, so
                // inpRomOffset + 1 has to stay inside the array.
                RomVector[inpRomOffset + 1].Value = mbHi;
                RomVector[inpRomOffset + 1].Description += string.Format("ConnectionModbus_On_{0}_{1}", conn.TargetObjectId, conn.TargetCellName);
            }
            
        }

        /// <summary>
        /// Runs a full serialization only for its side effects and returns ModbusRom. It also
        /// rewrites the dump file, sets HeaderDTO.UpdateDate to now and adds entries to DynamicRom,
        /// which is not cleared on this path.
        /// </summary>
        public List<DynamicRomEntry> GenerateModbusRomTableForRemoreControl(BrinotiaProjectDTO project)
        {
            // The returned descriptor array is discarded; only the ModbusRom built during the run
            // is used.
            SerializeBrinotiaProject(project);
            return ModbusRom;
        }

        /// <summary>
        /// Serializes Brinotia project into byte array.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>Byte array.</returns>
        public byte[] SerializeBrinotiaProjectAsByteArray(BrinotiaProjectDTO project)
        {
            // SerializeDynamicMemoryCell appends to DynamicRom while SerializeBrinotiaProject
            // runs, so clearing it first keeps strings from an earlier run out of this image.
            DynamicRom.Clear();
            MemoryVectorCellDescriptor[] memCells = this.SerializeBrinotiaProject(project);            

            // The static image and the appended strings share one buffer of the full ROM size. If
            // the strings run past its end, writing into memBytes throws IndexOutOfRangeException.
            byte[] memBytes = new byte[Consts.ROMVectorSize];
            int byteCount = 0;
            // memCells is already trimmed, so byteCount ends up equal to its length and the string
            // region begins right after the last written descriptor slot.
            for (int i = 0; i < memCells.Length; i++)
            {
                memBytes[i] = memCells[i] != null ? memCells[i].Value : (byte)0;
                byteCount += 1;
            }

            // Stays true until the first empty string has been met; after that, every empty string
            // reuses the terminator written for the first one.
            bool isfirst = true;

            // ATTENTION! We must take strings placement in the root of ROM to make it dynamic!

            // Fill the rom vector with dynamic memory cells (strings)

            int saveFirstByte = 0;
            // Entries are handled in the order their cells were serialized, so the strings are
            // laid out in that same order.
            foreach (var entry in DynamicRom)
            {
                // The index where this string's bytes will start. It becomes the address stored in
                // the entry's four-byte slot.
                int curStringIndex = byteCount;
                if (entry.unicode)
                {
                    // filter for binary, if it contains zeroes in short it is empty string
                    if (entry.values[0].Value != 0 || entry.values[1].Value != 0)
                    {
                        // The string's raw bytes are gathered from its descriptors, including the
                        // first four, whose values were also written to the address slot.
                        byte[] bytes = new byte[entry.values.Length];
                    
                        for (int i = 0; i < entry.values.Length; i++)
                        {
                            bytes[i] = entry.values[i].Value;
                        }

                        //!!! Force 2-byte encoding and fill only nesessary bytes.
                        byte[] bytes2 = Encoding.Unicode.GetBytes(Encoding.Unicode.GetString(bytes).TrimEnd('\0'));
                        foreach (var b in bytes2)
                            memBytes[byteCount++] = b;
                    }

                }
                else
                {
                    // In the single-byte path every zero byte is dropped, not only trailing ones.
                    // For example, values 72,0,105 are written as 72,105.
                    foreach (var descriptor in entry.values)
                    {
                        // shorten string data if it has null-values
                        if (descriptor.Value == 0) continue;
                        memBytes[byteCount++] = descriptor.Value;
                    }
                    
                }

                // Nothing was written for this entry. That happens when the first UTF-16 unit was
                // zero, even if later bytes were not (for example 0,0,65,0), or when every
                // single-byte value was zero.
                if (curStringIndex == byteCount)
                {
                    // string was empty
                    if (isfirst)
                    {
                        // the first empty string gets a shared terminator which all empty strings point to
                        memBytes[byteCount++] = 0;
                        // The first empty string's two zero bytes become the shared terminator,
                        // and saveFirstByte keeps its index for every later empty entry.
                        memBytes[byteCount++] = 0;
                        isfirst = false;
                        saveFirstByte = curStringIndex;
                    }
                    // The entry's slot, filled earlier with the descriptor's first four values, is
                    // overwritten with a 16-bit little-endian address and two zero bytes. An
                    // address above 0xFFFF would lose its high bits.
                    memBytes[entry.addressOffset] = (byte)(saveFirstByte & 0xff);
                    memBytes[entry.addressOffset + 1] = (byte)((saveFirstByte >> 8) & 0xff);
                    memBytes[entry.addressOffset + 2] = 0;
                    memBytes[entry.addressOffset + 3] = 0;

                }
                else
                {
                    // Hack dynamic memory cell address descriptions to use differen strings from dynamic region.
                    memBytes[byteCount++] = 0;
                    // Every non-empty string ends with two zero bytes, which terminate both
                    // single-byte strings and UTF-16 strings.
                    memBytes[byteCount++] = 0;
                    
                    // The entry's slot gets this string's start index. For example, a string
                    // placed at 1500 (0x05DC) gives the bytes 0xDC, 0x05, 0, 0.
                    memBytes[entry.addressOffset] = (byte)(curStringIndex & 0xff);
                    memBytes[entry.addressOffset + 1] = (byte)((curStringIndex >> 8) & 0xff);

                    memBytes[entry.addressOffset + 2] = 0;
                    memBytes[entry.addressOffset + 3] = 0;


                    
                }
            }
            


            // get the real rom vector size (maybe less)
            int romVectorRealSize = 0;
            // The returned image ends at its last non-zero byte or at the end of the strings
            // region, whichever is later, so string terminators are kept.
            for (int i = RomVector.Length - 1; i >= 0; i--)
            {
                // RomVector and memBytes both hold Consts.ROMVectorSize items, so this scan covers
                // the whole byte buffer, including the strings just appended.
                if (memBytes[i] != 0)
                {
                    romVectorRealSize = i + 1;
                    break;
                }
            }
            // Example: if the last non-zero byte is at 1597 but the strings, with their
            // terminators, end at byteCount 1600, the image is 1600 bytes long, so the final zero
            // terminator is kept.
            romVectorRealSize = System.Math.Max(romVectorRealSize, byteCount);

            byte[] realRomVector = new byte[romVectorRealSize];
            // The header writes ten bytes of version and library code before the ROM size field,
            // so bytes 10 and 11 are that field's two low bytes. Here they are replaced with the
            // final image length, and bytes 12 and 13 keep the value written by
            // FillRomAndRamVectorsSize.
            if (Utils.Consts.UseDMAforAll)
            {
                //we should rewrite this byte except weare not using dma in the DLL
                memBytes[10] = (byte)(romVectorRealSize & 0xff);
                memBytes[11] = (byte)(romVectorRealSize >> 8 & 0xff); ;
            }
            // The copy runs after bytes 10 and 11 are patched, so the returned image contains the
            // patched length. Those bytes lie inside the image, so patching them cannot change its
            // size.
            for (int i = 0; i < romVectorRealSize; i++)
            {
                realRomVector[i] = memBytes[i];
            }

            return realRomVector;
        }

        /// <summary>
        /// The working descriptor array of the current run. Every Serialize and Fill helper writes
        /// into it by absolute index, and it is null until SerializeBrinotiaProject has started.
        /// </summary>
        private MemoryVectorCellDescriptor[] RomVector
        {
            get;
            set;
        }

        /// <summary>
        /// Taken from the project at the start of each run. FillUpdateDate also writes to it, so
        /// the caller's header DTO is changed.
        /// </summary>
        private BrinotiaRomHeaderDTO HeaderDTO
        {
            get;
            set;
        }

        /// <summary>
        /// Set once by the constructor. It supplies the RAM index table, the RAM vector,
        /// RamVectorRealSize and the lookup from object id to vector element properties.
        /// </summary>
        private CorrelationsManager Correlations
        {
            get;
        }

        /// <summary>
        /// Gets or sets the RAM index table.
        /// </summary>
        /// <value>RAM index table.</value>
        private int[] RamIndexTable
        {
            // Indexed by object id. SerializeVectorElement reads the target element's base RAM
            // address from it for plain connections.
            get;
            set;
        }

        /// <summary>
        /// Serializes floor/room/mobile element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>Byte count of serialized ROM object.</returns>
        private int SerializeElement(BrinotiaRomElementDTOBase element, int offset)
        {
            // Dispatches on the element's runtime type. Any other type, and also a null element
            // (which matches none of the type patterns), reaches the default branch and throws.
            switch (element)
            {
                case BrinotiaFloorDTO floorDTO:
                    return this.SerializeFloor(floorDTO, offset);
                case BrinotiaRoomDTO roomDTO:
                    return this.SerializeRoom(roomDTO, offset);
                case BrinotiaMobileDisplayDTO mobileGridDTO:
                    return this.SerializeMobileGrid(mobileGridDTO, offset);
                case BrinotiaVectorElementDTO elementDTO:
                    return this.SerializeVectorElement(elementDTO, offset);
                default:
                    throw new Exception("Should not be here. Element is" + element);
            }
        }

        /// <summary>
        /// Serializes BRINOTIA header.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="project">Brinotia project.</param>
        private int SerializeHeader(int offset, BrinotiaProjectDTO project)
        {

            // memoryVector is the same array as RomVector. The order of these calls is the byte
            // layout: version and library code at 0 to 9, ROM and RAM sizes at 10 to 17, system id
            // at 18 to 29, country at 30 and 31, longitude and latitude at 32 to 39, and five
            // 20-byte phone numbers at 40 to 139.
            var memoryVector = this.RomVector;
            offset = this.FillVersionAndLibraryCode(memoryVector, offset);
            offset = this.FillRomAndRamVectorsSize(memoryVector, offset, project);
            offset = this.FillSystemId(memoryVector, offset);
            offset = this.FillCountryIndex(memoryVector, offset);
            offset = this.FillLongitude(memoryVector, offset);
            offset = this.FillLatitude(memoryVector, offset);
            offset = this.FillSecurityPhone(memoryVector, offset);

            offset = this.FillUser1Phone(memoryVector, offset);
            offset = this.FillUser2Phone(memoryVector, offset);
            offset = this.FillUser3Phone(memoryVector, offset);
            offset = this.FillUser4Phone(memoryVector, offset);

            // The layout continues with the UTC offset at 140 and 141, the summer-time flag at
            // 142, the temperature unit at 143, the length unit and a pad byte at 144 and 145, the
            // update date at 146 to 153, two 42-byte strings at 154 to 237, the installer phone at
            // 238 to 257 and the installer email at 258 to 299.
            offset = this.FillUTCTimeZone(memoryVector, offset);
            offset = this.FillIsSummerTimeUsed(memoryVector, offset);
            offset = this.FillTemperatureUnit(memoryVector, offset);
            offset = this.FillLengthUnit(memoryVector, offset);
            offset = this.FillUpdateDate(memoryVector, offset);
            offset = this.FillUserEmail(memoryVector, offset);
            offset = this.FillBrinotiaServerAddress(memoryVector, offset);
            offset = this.FillInstallerPhone(memoryVector, offset);
            offset = this.FillInstallerEmail(memoryVector, offset);
            // The project name starts at 300 and takes at least 128 bytes. A name longer than 64
            // UTF-16 code units writes more and shifts every later header field.
            offset = this.FillProjectName(HeaderDTO.ProjectName, memoryVector, offset);

            // The five serial settings that follow (BaudRate, Parity, StopBits, Timeout and
            // IntervalModbus) each write their index 0 byte and then their index 1 byte. Each
            // array needs at least two elements, or IndexOutOfRangeException is thrown.
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "BaudRate_0",
                Value = HeaderDTO.BaudRate[0]
            };
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "BaudRate_1",
                Value = HeaderDTO.BaudRate[1]
            };
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "Parity_0",
                Value = HeaderDTO.Parity[0]
            };
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "Parity_1",
                Value = HeaderDTO.Parity[1]
            };
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "StopBits_0",
                Value = HeaderDTO.StopBits[0]
            };
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "StopBits_1",
                Value = HeaderDTO.StopBits[1]
            };
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "Timeout_0",
                Value = HeaderDTO.Timeout[0]
            };
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "Timeout_1",
                Value = HeaderDTO.Timeout[1]
            };
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "TimeBetweenReq_0",
                Value = HeaderDTO.IntervalModbus[0]
            };
            memoryVector[offset++] = new MemoryVectorCellDescriptor()
            {
                Description = "TimeBetweenReq_1",
                Value = HeaderDTO.IntervalModbus[1]
            };

            // Each counted string takes one length byte plus its UTF-8 bytes. Because the count
            // properties keep only the low 8 bits, a 300-byte value gets a length byte of 44 while
            // all 300 bytes are still written.
            offset = FillHCString(HeaderDTO.FirstName, FirstNameAsUTF8ByteCount, memoryVector, offset); //firstname hc string
            offset = FillHCString(HeaderDTO.LastName, LastNameAsUTF8ByteCount, memoryVector, offset); //last name hc string
            offset = FillHCString(HeaderDTO.Street, StreetAsUTF8ByteCount, memoryVector, offset); //street hc string
            offset = FillHCString(HeaderDTO.PostCode, PostCodeAsUTF8ByteCount, memoryVector, offset); //postcode hc string
            offset = FillHCString(HeaderDTO.City, CityAsUTF8ByteCount, memoryVector, offset); //city hc string
            offset = FillHCString(HeaderDTO.InstallerFirstName, InstallerFirstNameAsUTF8ByteCount, memoryVector, offset); //installer first name hc string
            offset = FillHCString(HeaderDTO.InstallerLastName, InstallerLastNameAsUTF8ByteCount, memoryVector, offset); //installer last name hc string
            offset = FillHCString(HeaderDTO.InstallerCompany, InstallerCompanyAsUTF8ByteCount, memoryVector, offset); //installer company hc string
            // The time zone is written as a four-byte index rather than as its id string, after
            // the eight counted strings.
            offset = FillUTCTimeZoneId(memoryVector, offset);

            // The offset reached here covers the fixed part of the header, including the 128-byte
            // project name, the length bytes and UTF-8 bytes of the counted strings and the time zone id.
            if (offset > Consts.ROMVectorHeaderSize)
            {
                // this means the part of the vector used by PCB overflow our part of ROM so the device cannot work.
                throw new Exception(BrinotiaProjectBinarySerializer_Res.Exception_FinalyQuantityOfBytesHeaderIsToBig);
            }
            // The header always takes exactly 1024 bytes, whatever was written, so the first
            // floor, room or element starts at offset 1024. The check above keeps the fixed
            // part plus the length-prefixed strings within that block.
            return Consts.ROMVectorHeaderSize;
        }

        /// <summary>
        /// Gets the real byte-number of header (PCB-aware)
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        private int RealRomHeaderPCBAwareBytesCount
        {
            get { return 355; }
        }

        /// <summary>
        /// Gets the real byte-number of header (for UTF8 strings and size)
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        private int RealRomHeaderStringsBytesCount
        {
            // Adds nine single length bytes, the UTF-8 byte counts of the eight counted header
            // strings, and the UTF-8 byte count of the time zone id. For example, with every
            // string empty and the id "UTC", the total is 9 + 0 + 3 = 12.
            get
            {
                return 1 +//length byte for utf8 cstring
                       FirstNameAsUTF8ByteCount + 1 + //length byte for utf8 cstring
                       LastNameAsUTF8ByteCount + 1 +
                       StreetAsUTF8ByteCount + 1 +
                       PostCodeAsUTF8ByteCount + 1 +
                       CityAsUTF8ByteCount + 1 +
                       InstallerFirstNameAsUTF8ByteCount + 1 +
                       InstallerLastNameAsUTF8ByteCount + 1 +
                       InstallerCompanyAsUTF8ByteCount +1+
                       UTCTimeZoneAsUTF8ByteCount
                       ;
            }
        }

        /// <summary>
        /// Returns 0 for a null or empty value, and otherwise the UTF-8 byte count masked to one
        /// byte. For example, "José" gives 5 because é takes two bytes. The assertion only fires in
        /// debug builds, so in release builds a count of 300 silently becomes 44.
        /// </summary>
        private byte FirstNameAsUTF8ByteCount
        {
            get
            {
                if (String.IsNullOrEmpty(HeaderDTO.FirstName)) return 0;
                UTF8Encoding myUTF8Encoding = new UTF8Encoding();
                int byteCount = myUTF8Encoding.GetByteCount(HeaderDTO.FirstName);
                Debug.Assert(byteCount < 255, "FirstName.NameAsUTF8ByteCount must be less than 255");
                return (byte)(byteCount & byte.MaxValue);
            }
        }
        /// <summary>
        /// Follows the same rule as the first-name count, applied to HeaderDTO.LastName.
        /// </summary>
        private byte LastNameAsUTF8ByteCount
        {
            get
            {
                if (String.IsNullOrEmpty(HeaderDTO.LastName)) return 0;
                UTF8Encoding myUTF8Encoding = new UTF8Encoding();
                int byteCount = myUTF8Encoding.GetByteCount(HeaderDTO.LastName);
                Debug.Assert(byteCount < 255, "LastName.NameAsUTF8ByteCount must be less than 255");
                return (byte)(byteCount & byte.MaxValue);
            }
        }
        /// <summary>
        /// Follows the same rule, applied to HeaderDTO.Street. The result is passed to FillHCString
        /// as the length byte.
        /// </summary>
        private byte StreetAsUTF8ByteCount
        {
            get
            {
                if (String.IsNullOrEmpty(HeaderDTO.Street)) return 0;
                UTF8Encoding myUTF8Encoding = new UTF8Encoding();
                int byteCount = myUTF8Encoding.GetByteCount(HeaderDTO.Street);
                Debug.Assert(byteCount < 255, "Street.NameAsUTF8ByteCount must be less than 255");
                return (byte)(byteCount & byte.MaxValue);
            }
        }
        /// <summary>
        /// Follows the same rule, applied to HeaderDTO.PostCode. An ASCII-only postcode gives a
        /// count equal to its character count.
        /// </summary>
        private byte PostCodeAsUTF8ByteCount
        {
            get
            {
                if (String.IsNullOrEmpty(HeaderDTO.PostCode)) return 0;
                UTF8Encoding myUTF8Encoding = new UTF8Encoding();
                int byteCount = myUTF8Encoding.GetByteCount(HeaderDTO.PostCode);
                Debug.Assert(byteCount < 255, "PostCode.NameAsUTF8ByteCount must be less than 255");
                return (byte)(byteCount & byte.MaxValue);
            }
        }
        /// <summary>
        /// Follows the same rule, applied to HeaderDTO.City. For example, "Zürich" gives 7 because
        /// ü takes two bytes.
        /// </summary>
        private byte CityAsUTF8ByteCount
        {
            get
            {
                if (String.IsNullOrEmpty(HeaderDTO.City)) return 0;
                UTF8Encoding myUTF8Encoding = new UTF8Encoding();
                int byteCount = myUTF8Encoding.GetByteCount(HeaderDTO.City);
                Debug.Assert(byteCount < 255, "City.NameAsUTF8ByteCount must be less than 255");
                return (byte)(byteCount & byte.MaxValue);
            }
        }
        /// <summary>
        /// Follows the same rule, applied to HeaderDTO.InstallerFirstName.
        /// </summary>
        private byte InstallerFirstNameAsUTF8ByteCount
        {
            get
            {
                if (String.IsNullOrEmpty(HeaderDTO.InstallerFirstName)) return 0;
                UTF8Encoding myUTF8Encoding = new UTF8Encoding();
                int byteCount = myUTF8Encoding.GetByteCount(HeaderDTO.InstallerFirstName);
                Debug.Assert(byteCount < 255, "InstallerFirstName.NameAsUTF8ByteCount must be less than 255");
                return (byte)(byteCount & byte.MaxValue);
            }
        }
        /// <summary>
        /// Follows the same rule, applied to HeaderDTO.InstallerLastName.
        /// </summary>
        private byte InstallerLastNameAsUTF8ByteCount
        {
            get
            {
                if (String.IsNullOrEmpty(HeaderDTO.InstallerLastName)) return 0;
                UTF8Encoding myUTF8Encoding = new UTF8Encoding();
                int byteCount = myUTF8Encoding.GetByteCount(HeaderDTO.InstallerLastName);
                Debug.Assert(byteCount < 255, "InstallerLastName.NameAsUTF8ByteCount must be less than 255");
                return (byte)(byteCount & byte.MaxValue);
            }
        }
        /// <summary>
        /// Follows the same rule, applied to HeaderDTO.InstallerCompany.
        /// </summary>
        private byte InstallerCompanyAsUTF8ByteCount
        {
            get
            {
                if (String.IsNullOrEmpty(HeaderDTO.InstallerCompany)) return 0;
                UTF8Encoding myUTF8Encoding = new UTF8Encoding();
                int byteCount = myUTF8Encoding.GetByteCount(HeaderDTO.InstallerCompany);
                Debug.Assert(byteCount < 255, "InstallerCompany.NameAsUTF8ByteCount must be less than 255");
                return (byte)(byteCount & byte.MaxValue);
            }
        }
        /// <summary>
        /// Counts the UTF-8 bytes of the time zone's Id. A null HeaderDTO.UTCZone throws
        /// NullReferenceException before the empty check is reached.
        /// </summary>
        private byte UTCTimeZoneAsUTF8ByteCount
        {
            get
            {
                if (String.IsNullOrEmpty(HeaderDTO.UTCZone.Id)) return 0;
                UTF8Encoding myUTF8Encoding = new UTF8Encoding();
                int byteCount = myUTF8Encoding.GetByteCount(HeaderDTO.UTCZone.Id);
                Debug.Assert(byteCount < 255, "UTCZone.Id.NameAsUTF8ByteCount must be less than 255");
                return (byte)(byteCount & byte.MaxValue);
            }
        }
        /// <summary>
        /// Passes 255 as the maximum to the general overload.
        /// </summary>
        private byte UTF8ByteCount(string value, string memberName)
        {
            return UTF8ByteCount(value, memberName, 255);
        }

        /// <summary>
        /// Returns 0 for a null or empty value, and otherwise the UTF-8 byte count reduced to its
        /// low 8 bits. memberName only appears in the debug assertion message.
        /// </summary>
        private byte UTF8ByteCount(string value, string memberName, int maxCount)
        {
            if (String.IsNullOrEmpty(value)) return 0;
            UTF8Encoding myUTF8Encoding = new UTF8Encoding();
            int byteCount = myUTF8Encoding.GetByteCount(value);
            Debug.Assert(byteCount < 255, memberName + " must be less than 255");
            return (byte)(byteCount & byte.MaxValue);
        }

        /// <summary>
        /// Writes ten bytes. The major version always comes from HeaderDTO, while minor and build
        /// come from Consts in compatibility mode and from HeaderDTO otherwise, each low byte
        /// first. The four ASCII bytes of "STND" follow. For example, a major version of 258 is
        /// written as 0x02 and 0x01.
        /// </summary>
        private int FillVersionAndLibraryCode(MemoryVectorCellDescriptor[] memory, int offset)
        {
            byte byte0 = (byte)(HeaderDTO.VersionMajor & 0xff);
            byte byte1 = (byte)(HeaderDTO.VersionMajor >> 8 & 0xff);
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "VersionMajorLo" };
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "VersionMajorHi" };


            if (Consts.CompatibilityMode)
            {
                byte0 = (byte)(Consts.VersionMinor & 0xff);
                byte1 = (byte)(Consts.VersionMinor >> 8 & 0xff);
            }
            else
            {
                byte0 = (byte)(HeaderDTO.VersionMinor & 0xff);
                byte1 = (byte)(HeaderDTO.VersionMinor >> 8 & 0xff);
            }
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "VersionMinorLo" };
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "VersionMinorHi" };

            if (Consts.CompatibilityMode)
            {
                byte0 = (byte)(Consts.VersionBuild & 0xff);
                byte1 = (byte)(Consts.VersionBuild >> 8 & 0xff);
            }
            else
            {
                byte0 = (byte)(HeaderDTO.VersionBuild & 0xff);
                byte1 = (byte)(HeaderDTO.VersionBuild >> 8 & 0xff);
            }
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "VersionBuildLo" };
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "VersionBuildHi" };

            byte[] bytes = Encoding.ASCII.GetBytes("STND");
            if (bytes.Length != 4)
                throw new Exception(BrinotiaProjectBinarySerializer_Res.Exception_FillLibraryCodeBytesAarrayHasInvalidLength);
            for (int i = 0; i < 4; i++)
            {
                memory[offset++] = new MemoryVectorCellDescriptor() { Value = bytes[i], Description = "LibraryCode" };
            }
            return offset;
        }

        /// <summary>
        /// Writes the ROM size that BrinotiaProjectUtils computes and then the RAM size from
        /// Correlations, four bytes each. BitConverter follows the machine's byte order, which is
        /// low byte first on little-endian hardware.
        /// </summary>
        private int FillRomAndRamVectorsSize(MemoryVectorCellDescriptor[] memory, int offset, BrinotiaProjectDTO projectDTO)
        {
            // Rom vector size
            var romVectorByteArray = BitConverter.GetBytes(BrinotiaProjectUtils.CalcRomVectorRealSize(projectDTO));
            for (int i = 0; i < 4; ++i)
                memory[offset++] = new MemoryVectorCellDescriptor()
                {
                    Value = romVectorByteArray[i],
                    Description = "RomVectorSizeByte"
                };

            // Ram vector size
            var ramVectorByteArray = BitConverter.GetBytes(Correlations.RamVectorRealSize);
            for (int i = 0; i < 4; ++i)
                memory[offset++] = new MemoryVectorCellDescriptor()
                {
                    Value = ramVectorByteArray[i],
                    Description = "RamVectorSizeByte"
                };

            return offset;
        }

        /// <summary>
        /// Always writes exactly 12 bytes. A shorter id is padded with zeros, a longer one is cut
        /// to its first 12 bytes, and a null id gives 12 zeros.
        /// </summary>
        private int FillSystemId(MemoryVectorCellDescriptor[] memory, int offset)
        {
            byte[] bytes = new byte[12];
            Array.Clear(bytes, 0, 12);//fill the array with zeroes which mean blank symbol in our system-id string
            if (HeaderDTO.SystemId != null)
            {
                for (int i = 0; i < 12 && i < HeaderDTO.SystemId.Length; i++)
                {
                    bytes[i] = HeaderDTO.SystemId[i];
                }
            }
            for (int i = 0; i < 12; i++)
            {
                memory[offset++] = new MemoryVectorCellDescriptor() { Value = bytes[i], Description = "SystemID" };
            }
            return offset;
        }
        /// <summary>
        /// Writes only the low 16 bits of Country, low byte first.
        /// </summary>
        private int FillCountryIndex(MemoryVectorCellDescriptor[] memory, int offset)
        {
            byte byte0 = (byte)(HeaderDTO.Country & 0xff);
            byte byte1 = (byte)(HeaderDTO.Country >> 8 & 0xff);

            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "CountryIndexLo" };
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "CountryIndexHi" };

            return offset;
        }
        /// <summary>
        /// Writes ProjectVersion as two bytes, low byte first.
        /// </summary>
        private int FillVersionNo(MemoryVectorCellDescriptor[] memory, int offset)
        {
            byte byte0 = (byte)(HeaderDTO.ProjectVersion & 0xff);
            byte byte1 = (byte)(HeaderDTO.ProjectVersion >> 8 & 0xff);

            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "VersionyLo" };
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "VersionHi" };
            return offset;
        }
        /// <summary>
        /// Takes the first four bytes that BitConverter produces for Longitude, in the machine's
        /// byte order.
        /// </summary>
        private int FillLongitude(MemoryVectorCellDescriptor[] memory, int offset)
        {
            var lon = BitConverter.GetBytes(HeaderDTO.Longitude);
            for (int i = 0; i < 4; ++i)
                memory[offset++] = new MemoryVectorCellDescriptor() { Value = lon[i], Description = "LongitudeByte" };
            return offset;
        }
        /// <summary>
        /// Takes the first four bytes of Latitude in the same way as the longitude.
        /// </summary>
        private int FillLatitude(MemoryVectorCellDescriptor[] memory, int offset)
        {
            var lat = BitConverter.GetBytes(HeaderDTO.Latitude);
            for (int i = 0; i < 4; ++i)
                memory[offset++] = new MemoryVectorCellDescriptor() { Value = lat[i], Description = "LatitudeByte" };
            return offset;
        }
        /// <summary>
        /// Each phone field delegates to FillPhoneNumber. A null phone object in HeaderDTO throws
        /// NullReferenceException when its Number is read.
        /// </summary>
        private int FillSecurityPhone(MemoryVectorCellDescriptor[] memory, int offset)
        {
            return FillPhoneNumber(HeaderDTO.SecurityPhone.Number, memory, offset);
        }
        private int FillUser1Phone(MemoryVectorCellDescriptor[] memory, int offset)
        {
            return FillPhoneNumber(HeaderDTO.User1Phone.Number, memory, offset);
        }
        private int FillUser2Phone(MemoryVectorCellDescriptor[] memory, int offset)
        {
            return FillPhoneNumber(HeaderDTO.User2Phone.Number, memory, offset);
        }
        private int FillUser3Phone(MemoryVectorCellDescriptor[] memory, int offset)
        {
            return FillPhoneNumber(HeaderDTO.User3Phone.Number, memory, offset);
        }
        private int FillUser4Phone(MemoryVectorCellDescriptor[] memory, int offset)
        {
            return FillPhoneNumber(HeaderDTO.User4Phone.Number, memory, offset);
        }
        /// <summary>
        /// Always writes 20 bytes with one decimal digit per byte; every other character is
        /// skipped. At most 19 digits are kept and unused positions stay 255, so the last byte is
        /// always 255. For example, "+49 (30) 1234" gives 4,9,3,0,1,2,3,4 followed by twelve bytes
        /// of 255.
        /// </summary>
        private int FillPhoneNumber(string phoneNumber, MemoryVectorCellDescriptor[] memory, int offset)
        {
            byte[] digits = new byte[20];
            for (int i = 0; i < 20; ++i)
                digits[i] = 255;

            int digitIdx = 0;
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                foreach (char c in phoneNumber)
                {
                    if (c >= '0' && c <= '9' && digitIdx < 19)//expect '0'->'9'
                        digits[digitIdx++] = (byte)(c - '0');
                }
            }

            // make 20 digits    

            for (int i = 0; i < 20; ++i)
                memory[offset++] = new MemoryVectorCellDescriptor() { Value = digits[i], Description = "PhoneDigit" };

            return offset;
        }
        /// <summary>
        /// The base offset in minutes is cast to Int16, which truncates fractional minutes toward
        /// zero, and written as two's complement, low byte first. For example, -5 hours gives -300,
        /// which is 0xFED4, so the bytes are 0xD4 and 0xFE.
        /// </summary>
        private int FillUTCTimeZone(MemoryVectorCellDescriptor[] memory, int offset)
        {
            Double utcOffsetMinutesDouble = HeaderDTO.UTCZone.BaseUtcOffset.TotalMinutes;
            Int16 utcOffsetMinutes = (Int16)utcOffsetMinutesDouble;
            byte byte0 = (byte)(utcOffsetMinutes & 0xff);
            byte byte1 = (byte)((utcOffsetMinutes >> 8) & 0xff);

            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "UTCOffsetLo" };
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "UTCOffsetHi" };
            return offset;
        }
        /// <summary>
        /// Writes a single byte, 1 for true and 0 for false.
        /// </summary>
        private int FillIsSummerTimeUsed(MemoryVectorCellDescriptor[] memory, int offset)
        {
            byte val = (byte)(HeaderDTO.IsSummerTimeUsed ? 1 : 0);
            
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = val, Description = "IsSummerTimeUsed" };
            return offset;
        }
        /// <summary>
        /// Writes only the low byte of the unit's numeric value.
        /// </summary>
        private int FillTemperatureUnit(MemoryVectorCellDescriptor[] memory, int offset)
        {
            byte val = (byte)HeaderDTO.TemperatureUnit;

            memory[offset++] = new MemoryVectorCellDescriptor() { Value = val, Description = "TemperatureUnit" };
            return offset;
        }
        /// <summary>
        /// Writes two bytes, the unit value and a zero pad, which brings the update date to an even
        /// offset (146).
        /// </summary>
        private int FillLengthUnit(MemoryVectorCellDescriptor[] memory, int offset)
        {
            byte val = (byte)HeaderDTO.LengthUnit;

            memory[offset++] = new MemoryVectorCellDescriptor() { Value = val, Description = "LengthUnit" };

            // space fill
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = (byte)0, Description = "Space" };
            return offset;
        }
        /// <summary>
        /// This changes the caller's header, so each serialization stamps UpdateDate with the local
        /// time of that run.
        /// </summary>
        private int FillUpdateDate(MemoryVectorCellDescriptor[] memory, int offset)
        {
            // Header DTO doesn't have an UTC timestamp.
            // Instead, we use the current timestamp
            HeaderDTO.UpdateDate = DateTime.Now;

            // Writes the eight bytes of the tick count in the machine's byte order.
            var updDate = BitConverter.GetBytes(HeaderDTO.UpdateDate.Value.Ticks);
            for (int i = 0; i < 8; ++i)
                memory[offset++] = new MemoryVectorCellDescriptor() { Value = updDate[i], Description = "UpdateDateByte" };

            return offset;
        }
        /// <summary>
        /// Like the server address and installer email, this field takes 42 bytes: 41 character
        /// bytes plus the pad byte.
        /// </summary>
        private int FillUserEmail(MemoryVectorCellDescriptor[] memory, int offset)
        {
            return FillPCBString(HeaderDTO.Email, memory, offset, true);
        }
        private int FillBrinotiaServerAddress(MemoryVectorCellDescriptor[] memory, int offset)
        {
            return FillPCBString(HeaderDTO.BrinotiaServerAddress, memory, offset, true);
        }
        private int FillInstallerPhone(MemoryVectorCellDescriptor[] memory, int offset)
        {
            return FillPhoneNumber(HeaderDTO.InstallerPhone.Number, memory, offset);
        }
        private int FillInstallerEmail(MemoryVectorCellDescriptor[] memory, int offset)
        {
            return FillPCBString(HeaderDTO.InstallerEmail, memory, offset, true);
        }

        /// <summary>
        /// Each char is cast to a byte, which keeps only its low 8 bits; for example, 'Ł' (U+0141)
        /// is written as 0x41. A string longer than 41 chars throws IndexOutOfRangeException, and a
        /// 41-char string leaves no zero byte among its 41 bytes.
        /// </summary>
        private int FillPCBString(string str, MemoryVectorCellDescriptor[] memory, int offset, bool spaceFill)
        {
            byte[] bytes = new byte[41];

            for (int i = 0; i < 41; i++)
                bytes[i] = 0;

            int strIdx = 0;
            if (!string.IsNullOrEmpty(str))
            {
                foreach (char c in str)
                {
                    byte charByte = (byte)(c);
                    bytes[strIdx++] = charByte;
                }
            }

            // fill 41 letters

            for (int i = 0; i < 41; i++)
                memory[offset++] = new MemoryVectorCellDescriptor() { Value = bytes[i], Description = "StringChar" };

            // space fill
            if (spaceFill)
                memory[offset++] = new MemoryVectorCellDescriptor() { Value = (byte)0, Description = "Space" };

            return offset;
        }
        /// <summary>
        /// Encodes HeaderDTO.ProjectName as UTF-16 little-endian and pads it with zeros up to 128
        /// bytes. For example, "Home" gives 8 bytes followed by 120 zeros, while a longer name
        /// writes all of its bytes and so moves every following field.
        /// </summary>
        private int FillProjectName(string str, MemoryVectorCellDescriptor[] memory, int offset)
        {
            int initialOffset = offset;
            // UTF-16 encode and write to ROM
            if (!string.IsNullOrEmpty(HeaderDTO.ProjectName))
            {
                byte[] encArray = Encoding.Unicode.GetBytes(HeaderDTO.ProjectName);
                // write to ROM
                foreach (var item in encArray)
                {
                    memory[offset++] = new MemoryVectorCellDescriptor() { Value = item, Description = "UTF8_Byte" };
                }
            }

            // we must fill the vector until 128th byte.
            if (offset - initialOffset < 128)
            {
                for (int i = offset - initialOffset; i < 128; i++)
                {
                    memory[offset++] = new MemoryVectorCellDescriptor() { Value = 0, Description = "UTF8_Byte" };
                }
            }

            return offset;
        }


        /// <summary>
        /// Writes exactly 127 bytes, each char cut to its low byte and the rest zero-filled. A name
        /// longer than 127 chars throws IndexOutOfRangeException.
        /// </summary>
        private int FillProjectName(MemoryVectorCellDescriptor[] memory, int offset)
        {
            byte[] bytes = new byte[127];

            for (int i = 0; i < 127; i++)
                bytes[i] = 0;

            int strIdx = 0;
            if (!string.IsNullOrEmpty(HeaderDTO.ProjectName))
            {
                foreach (char c in HeaderDTO.ProjectName)
                {
                    byte charByte = (byte)(c);
                    bytes[strIdx++] = charByte;
                }
            }

            // fill 127 letters

            for (int i = 0; i < 127; i++)
                memory[offset++] = new MemoryVectorCellDescriptor() { Value = bytes[i], Description = "StringChar" };

            return offset;
        }

        //Serialize one human-comprehensive string and its length
        //that are used in header.
        //NOTE: THEY ARE DIFFERENT from ordinnary strings. They use 
        //extra leading byte which stores the number of UTF-8 bytes.
        // Ex. FillHCString("wha", 3, memory, offset) will result in
        // [3 119 104 97]
        private int FillHCString(string str, int count, MemoryVectorCellDescriptor[] memory, int offset)
        {
            // The length byte is written exactly as passed in; it is not recomputed from str, so
            // it has to match the UTF-8 byte count. For example, "Zoë" needs a count of 4 and
            // writes 90,111,195,171. An empty string with count 0 writes a single zero byte.
            byte byte0 = (byte)count;
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "UTF8BytesCount" };
            if (!String.IsNullOrEmpty(str))
            {
                var byteArray = new UTF8Encoding().GetBytes(str);
                // write to ROM
                foreach (var item in byteArray)
                {
                    memory[offset++] = new MemoryVectorCellDescriptor() { Value = item, Description = "UTF8_Byte" };
                }
            }
            return offset;
        }
        /// <summary>
        /// Writes the position of UTCZone in the list of system time zones, as decided by
        /// TimeZoneInfo.Equals, as four bytes, low byte first. If no zone matches, the value is the
        /// number of zones, one past the last index. The list comes from the machine the program
        /// runs on.
        /// </summary>
        private int FillUTCTimeZoneId(MemoryVectorCellDescriptor[] memory, int offset)
        {
            int i = 0;

            foreach (TimeZoneInfo tzinfo in TimeZoneInfo.GetSystemTimeZones())
            {
                if (tzinfo.Equals(HeaderDTO.UTCZone)) break;
                i++;
            }
            int indexOfUTCTimeZoneId = i;

            byte byte0 = (byte)(indexOfUTCTimeZoneId & 0xff);
            byte byte1 = (byte)(indexOfUTCTimeZoneId >> 8 & 0xff);
            byte byte2 = (byte)(indexOfUTCTimeZoneId >> 16 & 0xff);
            byte byte3 = (byte)(indexOfUTCTimeZoneId >> 24 & 0xff);

            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "UtcTimeZoneHashLoLo" };
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "UtcTimeZoneHashLoHi" };
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte2, Description = "UtcTimeZoneHashHiLo" };
            memory[offset++] = new MemoryVectorCellDescriptor() { Value = byte3, Description = "UtcTimeZoneHashHiHi" };

            return offset;
        }

        /// <summary>
        /// Serializes standard ROM object properties.
        /// </summary>
        /// <param name="prop">Standard ROM object properties.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>Byte count of serialized ROM object.</returns>
        private int SerializeStandardRomObjectProperties(StandardRomObjectPropertiesDTO prop, int offset)
        {
            // Writes eight 16-bit fields, each low byte first: protocol (mapped by
            // MemCellHelper.GetProtocolValue), class, router, network, object, parent, preset and
            // tag. The node id follows. Only the protocol's low byte carries FirstCell.
            int protocolValue = MemCellHelper.GetProtocolValue(prop.Protocol);
            byte byte0 = (byte)(protocolValue & 0xff);
            byte byte1 = (byte)(protocolValue >> 8 & 0xff);

            int nodeIdByteCount = 0;

            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "ProtocolLo", FirstCell = true };
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "ProtocolHi" };

            // Class
            byte0 = (byte)(prop.Class & 0xff);
            byte1 = (byte)(prop.Class >> 8 & 0xff);

            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "ClassLo" };
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "ClassHi" };

            // RouterId
            byte0 = (byte)(prop.RouterID & 0xff);
            byte1 = (byte)(prop.RouterID >> 8 & 0xff);
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "RouterIdLo" };
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "RouterIdHi" };

            // NetworkID
            byte0 = (byte)(prop.NetworkID & 0xff);
            byte1 = (byte)(prop.NetworkID >> 8 & 0xff);
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "NetworkIdLo" };
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "NetworkIdHi" };

            // ObjectId
            byte0 = (byte)(prop.ObjectId & 0xff);
            byte1 = (byte)(prop.ObjectId >> 8 & 0xff);
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "ObjectIdLo" };
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "ObjectIdHi" };

            // ParentID
            byte0 = (byte)(prop.ParentId & 0xff);
            byte1 = (byte)(prop.ParentId >> 8 & 0xff);
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "ParentIdLo" };
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "ParentIdHi" };

            // Preset
            byte0 = (byte)(prop.Preset & 0xff);
            byte1 = (byte)(prop.Preset >> 8 & 0xff);
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "PresetLo" };
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "PresetHi" };

            // Tag
            byte0 = (byte)(prop.Tag & 0xff);
            byte1 = (byte)(prop.Tag >> 8 & 0xff);
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "TagLo" };
            RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "TagHi" };

            //NodeId; a number the loader kept as text (it keeps a Velux node id so) is written as that number
            int textNodeId;
            // A NodeID held as numeric text is replaced on the DTO itself by its int value; for
            // example, "0042" becomes 42.
            if (prop.NodeID is string && int.TryParse((string)prop.NodeID, out textNodeId))
                prop.NodeID = textNodeId;
            // An int or null NodeID takes two bytes and only its low 16 bits are kept. For
            // example, 70000 (0x11170) is written as 0x70 and 0x11.
            if (prop.NodeID is int || prop.NodeID == null)
            {
                nodeIdByteCount = 2;
                int nodeIdInt = (prop.NodeID == null) ? 0 : (int)prop.NodeID;
                byte0 = (byte)(nodeIdInt & 0xff);
                byte1 = (byte)((nodeIdInt >> 8) & 0xff);
                RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "NodeIdLo" };
                RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "NodeIdHi" };
            }
            else
            {
                // Any other NodeID has to be a byte array, or the cast throws
                // InvalidCastException; a non-numeric string therefore fails here. Its bytes are
                // written in order.
                byte[] nodeIdByteArray = (byte[])prop.NodeID;
                nodeIdByteCount = nodeIdByteArray.Length;
                int i = 0;
                foreach (var cell in nodeIdByteArray)
                {
                    RomVector[offset++] = new MemoryVectorCellDescriptor()
                    {
                        Value = cell,
                        Description = "NodeId" + (i++)
                    };
                }
            }

            // Callers advance their offset by this value, so it has to equal the 16 fixed bytes
            // plus the node id bytes written above.
            return BrinotiaProjectUtils.GetStandardRomObjectPropertiesByteCount(nodeIdByteCount);
        }

        /// <summary>
        /// The size BrinotiaProjectUtils computes must be even. The check rejects an element that
        /// would end exactly at the ROM size as well as one that goes past it. After the standard
        /// properties, one zero EvenFill byte is added when the unpadded count is odd.
        /// </summary>
        private int SerializeFloor(BrinotiaFloorDTO floorDTO, int offset)
        {
            int byteCount = BrinotiaProjectUtils.GetFloorRealByteCount(floorDTO);
            if (byteCount % 2 != 0)
            {
                throw new Exception(BrinotiaProjectBinarySerializer_Res.Exception_ObjectSavedInToROMHasToHaveStructure);
            }
            if (offset + byteCount >= Consts.ROMVectorSize)
            {
                throw new MemVectorSizeOverflowException(FlashProgrammingViewModel_Res.UIMessage_RomVectorTooSmallToContaintProject);
            }
            offset += this.SerializeStandardRomObjectProperties(floorDTO.StandardRomObjectPropertiesDTO, offset);
            if (BrinotiaProjectUtils.GetFloorByteCount(floorDTO) % 2 != 0)
            {
                this.RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = 0, Description = "EvenFill" };
            }

            // Returns the computed size, not the number of bytes written, so the next element
            // starts after any slots left null.
            return byteCount;
        }

        /// <summary>
        /// Follows the same even-size check, overflow check and padding rule as a floor, using the
        /// room counts from BrinotiaProjectUtils.
        /// </summary>
        private int SerializeRoom(BrinotiaRoomDTO roomDTO, int offset)
        {
            int byteCount = BrinotiaProjectUtils.GetRoomRealByteCount(roomDTO);
            if (byteCount % 2 != 0)
            {
                throw new Exception(BrinotiaProjectBinarySerializer_Res.Exception_ObjectSavedInToROMHasToHaveStructure);
            }
            if (offset + byteCount >= Consts.ROMVectorSize)
            {
                throw new MemVectorSizeOverflowException(FlashProgrammingViewModel_Res.UIMessage_RomVectorTooSmallToContaintProject);
            }
            offset += this.SerializeStandardRomObjectProperties(roomDTO.StandardRomObjectPropertiesDTO, offset);
            if (BrinotiaProjectUtils.GetRoomByteCount(roomDTO) % 2 != 0)
            {
                this.RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = 0, Description = "EvenFill" };
            }

            return byteCount;
        }

        /// <summary>
        /// Serializes the mobile grid.
        /// </summary>
        /// <param name="mobileGridDTO">The mobile grid.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>Byte count of serialized ROM object.</returns>
        private int SerializeMobileGrid(BrinotiaMobileDisplayDTO mobileGridDTO, int offset)
        {
            // After the standard properties come PosX and PosY, then column and row counts as
            // two-byte cells, then the description text. The text goes through SerializeMemCell
            // directly, so it creates no DynamicRom entry and is stored in place.
            int byteCount = BrinotiaProjectUtils.GetMobileGridRealByteCount(mobileGridDTO);
            if (byteCount % 2 != 0)
            {
                throw new Exception(BrinotiaProjectBinarySerializer_Res.Exception_ObjectSavedInToROMHasToHaveStructure);
            }
            if (offset + byteCount >= Consts.ROMVectorSize)
            {
                throw new MemVectorSizeOverflowException(FlashProgrammingViewModel_Res.UIMessage_RomVectorTooSmallToContaintProject);
            }
            StandardRomObjectPropertiesDTO standardProperties = mobileGridDTO.StandardRomObjectPropertiesDTO;
            offset += this.SerializeStandardRomObjectProperties(standardProperties, offset);

            // Only the low 16 bits of PosX and PosY are written, low byte first.
            byte byte0 = (byte)(standardProperties.PosX & 0xff);
            byte byte1 = (byte)(standardProperties.PosX >> 8 & 0xff);

            this.RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "PosXLo" };
            this.RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "PosXHi" };

            byte0 = (byte)(standardProperties.PosY & 0xff);
            byte1 = (byte)(standardProperties.PosY >> 8 & 0xff);
            this.RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte0, Description = "PosYLo" };
            this.RomVector[offset++] = new MemoryVectorCellDescriptor() { Value = byte1, Description = "PosYHi" };

            // Convert.ToByte throws OverflowException above 255. Each count fills one byte of the
            // grid's layout.
            offset = this.SerializeCell(
                name: "ColumnCount",
                description: "Number of columns.",
                size: MEMCellSize.Short, // MemCell serializer will correctly serialize 1-byte number field into array with 2 byte length.
                value: BitConverter.GetBytes((short)Convert.ToByte(mobileGridDTO.ColumnCount)),
                offset: offset,
                veName: mobileGridDTO.DescriptionText,
                veId: "mobileGridCols");

            // Handled like ColumnCount; a row count above 255 throws OverflowException from
            // Convert.ToByte.
            offset = this.SerializeCell(
                name: "RowCount",
                description: "Number of rows.",
                size: MEMCellSize.Short,// MemCell serializer will correctly serialize 1-byte number field into array with 2 byte length.
                value: BitConverter.GetBytes((short)Convert.ToByte(mobileGridDTO.RowCount)),
                offset: offset,
                veName: mobileGridDTO.DescriptionText,
                veId: "mobileGridRows");

            // A null DescriptionText writes no cell. The same text also becomes the veName prefix
            // in the cells' descriptions.
            if (mobileGridDTO.DescriptionText != null)
                offset = this.SerializeCell(
                    name: "DescriptionText",
                    description: "Name of grid",
                    size: MEMCellSize.Dynamic,
                    value: System.Text.Encoding.Unicode.GetBytes(mobileGridDTO.DescriptionText),
                    offset: offset,
                    veName: mobileGridDTO.DescriptionText,
                    veId: "mobileGridName");

            return byteCount;
        }

        /// <summary>
        /// Builds a temporary MEMCellData, turns its value into a string with MemCellHelper, and
        /// lets SerializeMemCell parse it back. Generated cells therefore go through the same
        /// text-to-bytes path as project cells. Returns the new offset, not a byte count.
        /// </summary>
        private int SerializeCell(string name, string description, MEMCellSize size, byte[] value, int offset, string veName, string veId)
        {
            MEMCellData cellData = new MEMCellData()
            {
                CellSize = size,
                Description = new XmlLocalString() { DefaultPhrase = description },
                Value = value,
                Name = new XmlLocalString() { DefaultPhrase = name }
            };
            MemCellDTO memCellDTO = new MemCellDTO()
            {
                CellName = cellData.Name.DefaultPhrase,
                CellValue = MemCellHelper.MemCellValueToString(cellData)
            };

            offset = this.SerializeMemCell(memCellDTO.CellValue, cellData, offset, memCellDTO.CellName, veName, veId);
            return offset;
        }
        /// <summary>
        /// Serializes the vector element.
        /// </summary>
        /// <param name="veDto">The ve dto.</param>
        /// <param name="offset">The offset.</param>
        /// <returns> Byte count of serialized ROM object.</returns>
        private int SerializeVectorElement(BrinotiaVectorElementDTO veDto, int offset)
        {
            // Looks up the element's properties by object id and casts them to VEInVDProperties; a
            // different type throws InvalidCastException. The size is taken from the VE
            // definition, not from the DTO's cells.
            VEInVDProperties veProps = (VEInVDProperties)this.Correlations.IdsToReferences[veDto.StandardRomObjectPropertiesDTO.ObjectId];
            int byteCount = BrinotiaProjectUtils.GetVectorElementByteCount(veProps.VE);
            if (byteCount % 2 != 0)
            {
                throw new Exception(BrinotiaProjectBinarySerializer_Res.Exception_ObjectSavedInToROMHasToHaveStructure);
            }
            if (offset + byteCount >= Consts.ROMVectorSize)
            {
                throw new MemVectorSizeOverflowException(FlashProgrammingViewModel_Res.UIMessage_RomVectorTooSmallToContaintProject);
            }
            // Kept as the base for the source cell offsets of this element's connections, and for
            // the written-bytes figure in the debug line.
            int startOffset = offset;
            // Rom object properties
            offset += this.SerializeStandardRomObjectProperties(veDto.StandardRomObjectPropertiesDTO, offset);

            // Mem cells

            bool unicode = false;
            // Cells are written one after another, each serializer returning the next offset, so
            // the DTO's cell order decides their ROM positions.
            foreach (MemCellDTO memCellDto in veDto.MemCells)
            {
                // Inside this block a cell is skipped, and takes no bytes, in three cases.
                // elementDesc is always skipped. Any other cell whose Id is 200 or more is
                // skipped. elementName is kept only for HMI_IS55, or for class 907 when its Id is
                // below 200.
                try
                {
                	// An exception while handling one cell is written to debug output and ends the
                	// serialization, so no image with that cell left as zero bytes is returned.
                	MEMCellData realMemCell = veProps.VE.GetROMCell(memCellDto.CellName);
                	// don't write RAM/Connections for soft button
                    if ((memCellDto.CellName.Equals("elementName") && veProps.VE.Class != 907 ||
                         memCellDto.CellName.Equals("elementDesc") || realMemCell.Id >= 200) &&
                        (!memCellDto.CellName.Equals("elementName") || veProps.VE.Protocol != VEProtocol.HMI_IS55)) continue;

                    // Pick memory cells that are displayed in MemoryCellViewer and
                    // ignore their values because they are pre-filled with DefaultCellValues from XML
                    IEnumerable<VSEInVEProperties> visibles = from vse in veProps.VE.VectorSubElements
                                                              where (vse.Type == VectorSubElementType.MemCellVisible || vse.Type == VectorSubElementType.ConstantStringVisible) &&
                                                              vse.MemCellId.HasValue && vse.MemCellId.Equals(realMemCell.Id)
                                                              select vse;
                    // The zeroed value only reaches the plain SerializeMemCell branch; the dynamic
                    // and rich-input paths read memCellDto directly.
                    string memVal = memCellDto.CellValue;
                    if (visibles.Any())
                    {
                        memVal = "0";
                    }
                    // A dynamic cell is flagged as UTF-16 in any of these cases: cell 15 of a
                    // VVNetwork_IS60 element, every elementName, and cells with a day-of-week mask
                    // or date editor.
                    if (BrinotiaProjectUtils.IsMemCellDMASerializable(realMemCell.CellSize))
                    {
                        if (veProps.VE.Protocol == VEProtocol.VVNetwork_IS60)
                        {
                            if (realMemCell.Id == 15)
                            {
                                unicode = true;
                            }
                        }
                        // Every elementName takes the UTF-16 path, but its value is only rewritten
                        // as a UTF-16 byte list for class 907 or HMI_IS55.
                        if (memCellDto.CellName.Equals("elementName"))
                        {
                            unicode = true;
                            if (veProps.VE.Class == 907 || veProps.VE.Protocol == VEProtocol.HMI_IS55) 
                            {
                                // The name is re-encoded as UTF-16 and stored back into the DTO
                                // as a comma-separated byte list. For example, "A" becomes "65,0".
                                // This changes the project DTO itself.
                                byte[] unicodeBytes = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, Encoding.UTF8.GetBytes(memCellDto.CellValue));
                                string unicodeStr = string.Join(",", unicodeBytes);
                                memCellDto.CellValue = unicodeStr;
                            }
                        }

                        // Day-of-week masks and dates in Brinotia format are also carried through the
                        // UTF-16 path of the byte pass.
                        if (realMemCell.MemCellValueEditor == MemCellValueEditorTypes.DayOfWeekMask || realMemCell.MemCellValueEditor == MemCellValueEditorTypes.DateInBrinotiaFormat)
                        {
                            unicode = true;
                        }

                        // Only a four-byte address slot goes into ROM now; the string itself is
                        // appended later by SerializeBrinotiaProjectAsByteArray. Resetting the
                        // flag afterwards keeps it from carrying over to the next cell.
                        offset = SerializeDynamicMemoryCell(memCellDto, realMemCell, offset, unicode);
                        unicode = false;//just in case

                    }
                    else if (MemCellHelper.IsMemCellRichInputSerializable(realMemCell.CellSize))
                    {
                        // Cells whose size MemCellHelper accepts for rich input are handed,
                        // together with the element's properties, to SerializeInOutRomCell.
                        offset = this.SerializeInOutRomCell(memCellDto, realMemCell.CellSize, offset, veProps, realMemCell);
                    }
                    else 
                    {
                        // For class 0x200, displayable cells write nothing, so their slots stay
                        // null and later become zero bytes.
                        if (veProps.StandardROMObjectProperties.Class == 0x200 && realMemCell.IsDisplayable) continue;
                        
                        // The file name and object id only shape the descriptions; the bytes come
                        // from memVal.
                        offset = SerializeMemCell(
                            cellValue: memVal,
                            realMemCell: realMemCell,
                            offset: offset,
                            cellName: memCellDto.CellName,
                            veName: veProps.VE.VectorElementFileName,
                            veId: veProps.StandardROMObjectProperties.ObjectId.ToString());

                    }

                }
                catch (Exception e)
                {
                    // throw; rethrows the same exception with its original stack.
                    Debug.WriteLine(e.Message);
                    throw;
                }

            }

            // Write vector element connections.
            foreach (ConnectionDTO conn in veDto.Connections)
            {
                // Single throws if the target VE has no cell with that name, or more than one.
                VEInVDProperties targetVeProps = (VEInVDProperties)this.Correlations.IdsToReferences[conn.TargetObjectId];
                var targetCell = targetVeProps.VE.AllMemCells.Single(p => p.Name.DefaultPhrase == conn.TargetCellName);
                // Calc target VE RAM address.
                int addr = this.RamIndexTable[targetVeProps.StandardROMObjectProperties.ObjectId];

                // Calc source VE source cell ROM address.
                int inpRomOffset = startOffset +
                                   veProps.VE.CalcROMCellOffsetInBytes(veProps.VE.GetROMCell(conn.SourceCellName).Id, Consts.UseDynamicMemory);

                // A rich connection is stored for later patching from ModbusRom. A plain one is
                // patched now with a RAM address: the target's base from RamIndexTable plus the
                // target cell's RAM offset. For example, base 0x0200 plus 6 gives 0x0206, written
                // as 0x06 and 0x02.
                if (conn.IsRichConnection)
                {
                    modbusConnections.Add(new ModbusConnectionDTO()
                    {
                        targetCell = targetCell,
                        targetVe = targetVeProps,
                        inpRomOffset = inpRomOffset,
                        conn = conn
                    });
                }
                else
                {
                    // Calc target VE RAM offset and append it to addr.
                    addr += targetVeProps.VE.CalcRAMCellOffsetInBytes(targetVeProps.VE.GetRAMCell(conn.TargetCellName).Id);
                    var mbLo = (byte)(addr & 0xff);
                    var mbHi = (byte)((addr >> 8) & 0xff);

                    // fill modbus setup
                    if (RomVector[inpRomOffset] == null)
                        RomVector[inpRomOffset] = new MemoryVectorCellDescriptor();

                    // The source cell's slot, usually written by the cell loop above, keeps its
                    // descriptor. The low address byte replaces its value, and the connection text
                    // is appended to its description.
                    RomVector[inpRomOffset].Value = mbLo;
                    RomVector[inpRomOffset].Description += string.Format("_Connection_from_{0}_{1}_to_{2}_On_{3}_{4}", veProps.StandardROMObjectProperties.Class, conn.SourceCellName, targetVeProps.StandardROMObjectProperties.Class, conn.TargetObjectId, conn.TargetCellName);

                    if (RomVector[inpRomOffset + 1] == null)
                        RomVector[inpRomOffset + 1] = new MemoryVectorCellDescriptor();
                    RomVector[inpRomOffset + 1].Value = mbHi;
                    RomVector[inpRomOffset + 1].Description += string.Format("_Connection_from_{0}_{1}_to_{2}_On_{3}_{4}", veProps.StandardROMObjectProperties.Class, conn.SourceCellName, targetVeProps.StandardROMObjectProperties.Class, conn.TargetObjectId, conn.TargetCellName);
                }

            }

            // Shows the declared size next to the bytes actually written, which can differ when
            // cells are skipped.
            Debug.WriteLine(String.Format("Ve: {0}, romsize: {1}, offset: {2}", veProps.VE.Class, byteCount, offset - startOffset));
            // Returns the declared size, not offset - startOffset, so the next element always
            // starts byteCount bytes after this one.
            return byteCount;
        }

        //Serialize MemCell to the descriptor array of bytes (specifically designed to work with mutable size strings)
        private int SerializeDynamicMemoryCell(MemCellDTO mc, MEMCellData realMemCell, int offset, bool unicode)
        {
            // Converts the cell's text into descriptors and records them, with the current offset
            // and the UTF-16 flag, as a DynamicRomEntry. Only the first four descriptors go into
            // ROM as the address slot, so the array needs at least four items. Returns offset + 4.
            MemoryVectorCellDescriptor[] descriptor = MemCellHelper.MemCellStringRepresentationAsCellDescriptorArray(mc.CellValue, realMemCell);
            DynamicRomEntry en = new DynamicRomEntry()
            {
                addressOffset = offset,
                values = descriptor,
                unicode = unicode
            };
            DynamicRom.Add(en);//add the new entry

            for (int i = 0; i < 4; i++)
            {
                // These descriptor objects are shared with the DynamicRomEntry, so the new
                // descriptions show in both places.
                descriptor[i].Description = mc.CellName + "_address_byte_number_" + i;
                this.RomVector[offset++] = descriptor[i]; //fill the rom vector with DWORD value of a dynamic memory cell address
            }
            return offset;
        }

        /// <summary>
        /// Filled by SerializeDynamicMemoryCell and read by SerializeBrinotiaProjectAsByteArray,
        /// which clears it before each run.
        /// </summary>
        public List<DynamicRomEntry> DynamicRom { get; set; }
        /// <summary>
        /// Replaced with an empty list at the start of each SerializeBrinotiaProject run.
        /// AddModbusConnections reads target address offsets from it.
        /// </summary>
        public List<DynamicRomEntry> ModbusRom { get; set; }

        /// <summary>
        /// Serializes the mem cell.
        /// </summary>
        /// <param name="cellValue">The cell value.</param>
        /// <param name="realMemCell">The cell properties.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="cellName">Name of the cell.</param>
        /// <param name="veName">Name of the ve.</param>
        /// <param name="veId">The ve identifier.</param>
        /// <returns></returns>
        private int SerializeMemCell(string cellValue, MEMCellData realMemCell, int offset, string cellName, string veName, string veId)
        {
            // The helper decides how many descriptors the cell takes. Each one is labelled
            // veName_veId_cellName_Byte_i and written to consecutive slots, and the returned
            // offset points just past the last one.
            MemoryVectorCellDescriptor[] descriptor = MemCellHelper.MemCellStringRepresentationAsCellDescriptorArray(cellValue, realMemCell);
            for (int i = 0; i < descriptor.Length; i++)
            {
                descriptor[i].Description = veName + "_" + veId + "_" + cellName + "_Byte_" + i;
                this.RomVector[offset++] = descriptor[i];
            }

            return offset;
        }
    }
}
