/*
 * Indexes the vector element definitions of a library by type number and by file name. Initialize
 * must run first: it clears all three maps and refills them from the descriptors, deserializing
 * each definition and supplying a missing file name from the descriptor's path. Lookups by Key go
 * through GetDirectVEPropertiesReferenceForTypeNumber, which throws KeyNotFoundException for an
 * unknown number, and the clone and descriptor lookups build on it. The maps are static and have
 * no lock, so every caller shares them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utils.IO;
using WELLERO.Model;

namespace VelviBex.Model
{
    /// <summary>
    /// The vector element definitions of the loaded library, by type number (class and protocol)
    /// and by file name.
    /// </summary>
    public static class VectorElementsManager
    {
        /// <summary>
        /// Type number of a vector element: its class together with its protocol.
        /// </summary>
        public struct Key : IEquatable<Key>
        {
            /// <summary>
            /// A value type used as a dictionary key. Equals and GetHashCode must stay consistent
            /// so that equal keys find the same entry.
            /// </summary>
            public Key(int typeClass, VEProtocol protocol)
                : this()
            {
                Class = typeClass;
                Protocol = protocol;
            }

            /// <summary>
            /// Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            /// not a VEProtocol member.
            /// </summary>
            public Key(int typeClass, string protocolName)
                : this(typeClass, (VEProtocol)Enum.Parse(typeof(VEProtocol), protocolName))
            {
            }

            public int Class { get; private set; }

            public VEProtocol Protocol { get; private set; }

            public bool Equals(Key other)
            {
                return Class == other.Class && Protocol == other.Protocol;
            }

            public override bool Equals(object obj)
            {
                return obj is Key && Equals((Key)obj);
            }

            public override int GetHashCode()
            {
                // Multiplication binds tighter than ^. For class 3 and protocol value 1: 3 * 397 =
                // 1191, and 1191 ^ 1 = 1190.
                return Class * 397 ^ (int)Protocol;
            }

            public override string ToString()
            {
                // Used in the KeyNotFoundException messages below, as the class number, a slash
                // and the protocol name.
                return Class + "/" + Protocol;
            }
        }

        /// <summary>
        /// iDefinitions and iDescriptors always hold the same keys, because Initialize adds to both
        /// together.
        /// </summary>
        private static readonly Dictionary<Key, VEProperties> iDefinitions = new Dictionary<Key, VEProperties>();
        private static readonly Dictionary<Key, ResourceDescriptor> iDescriptors = new Dictionary<Key, ResourceDescriptor>();
        /// <summary>
        /// File names compare without case, so "Lamp" and "lamp" map to the same key.
        /// </summary>
        private static readonly Dictionary<string, Key> iKeysByFileName = new Dictionary<string, Key>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Replaces the definitions with those read from the given library files. A type number
        /// found twice keeps the first file.
        /// </summary>
        public static void Initialize(IEnumerable<ResourceDescriptor> vectorElementFiles)
        {
            iDefinitions.Clear();
            iDescriptors.Clear();
            iKeysByFileName.Clear();
            foreach (var descriptor in vectorElementFiles)
            {
                VEProperties ve = VEProperties.XmlDeserialize(descriptor);
                // A definition without its own file name takes the descriptor's file name without
                // extension: a path ending in "Lamp.xml" gives "Lamp".
                if (string.IsNullOrEmpty(ve.VectorElementFileName))
                    ve.VectorElementFileName = Path.GetFileNameWithoutExtension(descriptor.Path);
                var key = new Key(ve.Class, ve.Protocol);
                // For a repeated type number the whole later file is skipped, including its file
                // name.
                if (iDefinitions.ContainsKey(key)) continue;
                iDefinitions.Add(key, ve);
                iDescriptors.Add(key, descriptor);
                // Uses the indexer, not Add, so two kept definitions with the same file name leave
                // the later one's key without throwing.
                iKeysByFileName[ve.VectorElementFileName] = key;
            }
        }

        public static IEnumerable<Key> AllVETypeNumbers
        {
            // Returns a copied list, so a later Initialize does not change what a caller is
            // already enumerating.
            get { return new List<Key>(iDefinitions.Keys); }
        }

        /// <summary>
        /// The shared definition; callers must not change it.
        /// </summary>
        public static VEProperties GetDirectVEPropertiesReferenceForTypeNumber(Key key)
        {
            VEProperties ve;
            if (!iDefinitions.TryGetValue(key, out ve))
                throw new KeyNotFoundException("Vector element " + key + " is not in the library.");
            return ve;
        }

        /// <summary>
        /// A copy of the definition, to be placed in a drawing.
        /// </summary>
        public static VEProperties GetVEPropertiesCloneForTypeNumber(Key key)
        {
            // CloneAsVEProperties gives the drawing its own instance and leaves the shared
            // definition unchanged.
            return GetDirectVEPropertiesReferenceForTypeNumber(key).CloneAsVEProperties();
        }

        public static ResourceDescriptor GetResourceDescriptorForTypeNumber(Key key)
        {
            // Called only for its KeyNotFoundException, whose message names the type number. The
            // return value is discarded.
            GetDirectVEPropertiesReferenceForTypeNumber(key);
            return iDescriptors[key];
        }

        public static bool IsVEWithFileNamePresent(string fileName)
        {
            // A null name returns false instead of letting the dictionary throw.
            return fileName != null && iKeysByFileName.ContainsKey(fileName);
        }

        public static VEProperties GetDirectVEPropertiesReferenceForFileName(string fileName)
        {
            if (!IsVEWithFileNamePresent(fileName))
                throw new KeyNotFoundException("Vector element " + fileName + " is not in the library.");
            return iDefinitions[iKeysByFileName[fileName]];
        }
    }
}
