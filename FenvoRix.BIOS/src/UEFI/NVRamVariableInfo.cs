/*
 * Describes one UEFI variable by name, GUID string, buffer sizes and whether a probe found it,
 * with copy and value-equality support.
 */
namespace FenvoRix.BIOS.UEFI
{
    public class NVRamVariableInfo : ICloneable, IEquatable<NVRamVariableInfo>
    {
        public NVRamVariableInfo() : this(null, null, 0, 0, false)
        {
        }

        public NVRamVariableInfo(string newName, string newID, int newBufferSize, int newReservedBufferSize, bool bExist)
        {
            // A null name or ID becomes an empty string, so the parameterless constructor yields
            // empty strings, zero sizes and Exist false.
            Name = newName ?? string.Empty;
            ID = newID ?? string.Empty;
            Exist = bExist;
            BufferSize = newBufferSize;
            ReservedBufferSize = newReservedBufferSize;
        }

        public string Name { get; set; }
        public string ID { get; set; }
        public bool Exist { get; set; }
        public int BufferSize { get; set; }
        public int ReservedBufferSize { get; set; }

        public object Clone()
        {
            // Strings are immutable, so copying the references gives an independent copy.
            return new NVRamVariableInfo
            {
                Name = Name,
                ID = ID,
                Exist = Exist,
                BufferSize = BufferSize,
                ReservedBufferSize = ReservedBufferSize
            };
        }

        /// <summary>
        /// Compares all five properties: Name with an invariant-culture comparison, ID with ordinal
        /// string equality.
        /// </summary>
        public bool Equals(NVRamVariableInfo? other)
        {
            if( other == null) return false;
            return String.Equals(Name, other.Name, StringComparison.InvariantCulture)
                && ID == other.ID
                && Exist == other.Exist
                && BufferSize == other.BufferSize
                && ReservedBufferSize == other.ReservedBufferSize;
        }
    }

}
