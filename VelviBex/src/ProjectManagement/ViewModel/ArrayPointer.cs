using System;
using System.Linq;

namespace VelviBex.ProjectManagement.ViewModel
{
    /// <summary>
    /// A value-type cursor into an array: the array plus a 64-bit offset, with checked arithmetic.
    /// Copies share the array but move separately.
    /// </summary>
    public struct ArrayPointer<T>
    {
        T[] array;
        long address;

        public ArrayPointer(T[] array)
        {
            this.array = array;
            this.address = 0;
        }
        // Address proprties
        public int Address
        { get { return checked((int)address); } set { address = value; } }
        public long LongAddress
        { get { return address; } set { address = value; } }

        // Indexed data
        public T Value
        { get { return array[address]; } set { array[address] = value; } }
        public int ArrayLength
        { get { return array.Length; } }
        public long ArrayLongLength
        { get { return array.LongLength; } }
        public T[] SourceArray { get { return array; } }

        // Indexed data accessed by offset from the current points location
        public T this[int index]
        {
            // Index is relative to the current offset: with the offset at 4, [2] reads element 6.
            get { return array[checked(address + index)]; }
            set { array[checked(address + index)] = value; }
        }


        #region string conversion

        /// <summary>
        /// Checks whether the passed object is an ArrayPointer and contains the same address and value array as the instance.
        /// </summary>
        /// <param name="obj">Object to compare with.</param>
        /// <returns>True if the pased object is an ArrayPointer and contains the same address and value array as the instance. False otherwise.</returns>
        public override bool Equals(object obj)
        {
            return obj is ArrayPointer<T> && this == ((ArrayPointer<T>)obj);
        }

        /// <summary>
        /// Gets the hash code for the particuldar ArrayPointer object
        /// </summary>
        /// <returns>The Address of the ArrayPointer</returns>
        public override int GetHashCode()
        {
            // Throws OverflowException for offsets beyond int range.
            return checked((int)this.address);
        }



        #endregion

        #region operators +/-
        public static ArrayPointer<T> operator +(ArrayPointer<T> ap, int offset)
        {
            return new ArrayPointer<T>(ap.array)
            {
                address = checked(ap.address + offset)
            };
        }
        public static ArrayPointer<T> operator +(ArrayPointer<T> ap, long offset)
        {
            return new ArrayPointer<T>(ap.array)
            {
                address = checked(ap.address + offset)
            };
        }
        public static ArrayPointer<T> operator +(int offset, ArrayPointer<T> ap)
        {
            return new ArrayPointer<T>(ap.array)
            {
                address = checked(ap.address + offset)
            };
        }
        public static ArrayPointer<T> operator +(long offset, ArrayPointer<T> ap)
        {
            return new ArrayPointer<T>(ap.array)
            {
                address = checked(ap.address + offset)
            };
        }


        /// <summary>
        /// Returns a new cursor, so ++ works on structs stored in variables; the array is shared,
        /// not copied.
        /// </summary>
        public static ArrayPointer<T> operator ++(ArrayPointer<T> ap)
        {
            return new ArrayPointer<T>(ap.array)
            {
                address = checked(ap.address + 1)
            };
        }
        public static ArrayPointer<T> operator --(ArrayPointer<T> ap)
        {
            return new ArrayPointer<T>(ap.array)
            {
                address = checked(ap.address - 1)
            };
        }

        #endregion

        #region operators ==/!=

        public static bool operator ==(ArrayPointer<T> ap1, ArrayPointer<T> ap2)
        {
            // Equality is by array reference and offset, not by array contents.
            return ap1.array == ap2.array && ap1.address == ap2.address;
        }
        public static bool operator !=(ArrayPointer<T> ap1, ArrayPointer<T> ap2)
        {
            return ap1.array != ap2.array || ap1.address != ap2.address;
        }

        #endregion



    }
}
