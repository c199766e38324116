using System;

namespace EBooking
{
    public class VekObj : IComparable<VekObj>, IEquatable<VekObj>
    {
        /// <summary>
        ///Pocet dni
        /// </summary>
        private int pocetDni;

        /// <summary>
        ///Poce mesiacov
        /// </summary>
        private int pocetMesiacov;

        /// <summary>
        ///Pocet rokov
        /// </summary>
        private int pocetRokov;

        /// <summary>
        ///VekObj
        /// </summary>
        public VekObj()
        {
        }

        /// <summary>
        /// VekObj
        /// </summary>
        public VekObj(int roky, int mesiace, int dni)
            : this()
        {
            PocetRokov = roky;
            PocetMesiacov = mesiace;
            pocetDni = dni;
        }

        /// <summary>
        /// Pocet dni
        /// </summary>
        public int PocetDni
        {
            get { return pocetDni; }
            set { pocetDni = value; }
        }

        /// <summary>
        /// Pocet dni textom
        /// </summary>
        public string PocetDniText
        {
            get
            {
                switch (PocetDni)
                {
                    case 1:
                        return PocetDni.ToString() + " den";
                    case 2:
                    case 3:
                    case 4:
                        return PocetDni.ToString() + " dny";
                    default:
                        return PocetDni.ToString() + " dní";
                }
            }
        }

        /// <summary>
        /// Pocet mesiacov
        /// </summary>
        public int PocetMesiacov
        {
            get { return pocetMesiacov; }
            set { pocetMesiacov = value; }
        }

        /// <summary>
        /// Pocet mesiacov textom
        /// </summary>
        public string PocetMesiacovText
        {
            get
            {
                switch (PocetMesiacov)
                {
                    case 1:
                        return PocetMesiacov.ToString() + " měsíc";
                    case 2:
                    case 3:
                    case 4:
                        return PocetMesiacov.ToString() + " měsíce";
                    default:
                        return PocetMesiacov.ToString() + " měsíců";
                }
            }
        }

        /// <summary>
        /// Pocet rokov
        /// </summary>
        public int PocetRokov
        {
            get { return pocetRokov; }
            set { pocetRokov = value; }
        }

        /// <summary>
        /// Pocet rokov textom
        /// </summary>
        public string PocetRokovText
        {
            get
            {
                switch (PocetRokov)
                {
                    case 1:
                        return PocetRokov.ToString() + " rok";
                    case 2:
                    case 3:
                    case 4:
                        return PocetRokov.ToString() + " roky";
                    default:
                        return PocetRokov.ToString() + " roků";
                }
            }
        }
        /// <summary>
        /// Compares the inequality between the <see paramref="op1" /> and the
        /// <see paramref="op2" />.
        /// </summary>
        /// <param name="op1">The <see cref="VekObj" /> on the left hand
        /// side of the operand.</param>
        /// <param name="op2">The <see cref="VekObj" /> on the right hand
        /// side of the operand.</param>
        /// <returns>
        ///    <para><see langword="true" /> if the <see paramref="op1" /> is not
        ///       equal to the <see paramref="op2" />.</para>
        ///    <para>; otherwise, <see langword="false" />.</para>
        /// </returns>
        public static bool operator !=(VekObj op1, VekObj op2)
        {
            return !(op1 == op2);
        }

    /// <summary>
    /// Compares the <see paramref="op1" /> and the
    /// <see paramref="op2" />.
    /// </summary>
    /// <param name="op1">The <see cref="VekObj" /> on the left hand
    /// side of the operand.</param>
    /// <param name="op2">The <see cref="VekObj" /> on the right hand
    /// side of the operand.</param>
    /// <returns>
    ///    <para><see langword="true" /> if the <see paramref="op1" /> is less than
    ///       the <see paramref="op2" />.</para>
    ///    <para>; otherwise, <see langword="false" />.</para>
    /// </returns>
        public static bool operator <(VekObj op1, VekObj op2)
        {
            if ((object)op1 == null)
                throw new ArgumentNullException("op1");
            return op1.CompareTo(op2) < 0;
        }

        /// <summary>
        /// Compares the <see paramref="op1" /> and the
        /// <see paramref="op2" />.
        /// </summary>
        /// <param name="op1">The <see cref="VekObj" /> on the left hand
        /// side of the operand.</param>
        /// <param name="op2">The <see cref="VekObj" /> on the right hand
        /// side of the operand.</param>
        /// <returns>
        ///    <para><see langword="true" /> if the <see paramref="op1" /> is less than or
        ///       equal to the <see paramref="op2" />.</para>
        ///    <para>; otherwise, <see langword="false" />.</para>
        /// </returns>
        public static bool operator <=(VekObj op1, VekObj op2)
        {
            if ((object)op1 == null)
                throw new ArgumentNullException("op1");
            return op1.CompareTo(op2) <= 0;
        }

        /// <summary>
        /// Compares the equality between the <see paramref="op1" /> and the
        /// <see paramref="op2" />.
        /// </summary>
        /// <param name="op1">The <see cref="VekObj" /> on the left hand
        /// side of the operand.</param>
        /// <param name="op2">The <see cref="VekObj" /> on the right hand
        /// side of the operand.</param>
        /// <returns>
        ///    <para><see langword="true" /> if the <see paramref="op1" /> is equal to
        ///       the <see paramref="op2" />.</para>
        ///    <para>; otherwise, <see langword="false" />.</para>
        /// </returns>
        public static bool operator ==(VekObj op1, VekObj op2)
        {
            if ((object)op1 == null)
                return (object)op2 == null;
            return op1.Equals(op2);
        }

        /// <summary>
        /// Compares the <see paramref="op1" /> and the
        /// <see paramref="op2" />.
        /// </summary>
        /// <param name="op1">The <see cref="VekObj" /> on the left hand
        /// side of the operand.</param>
        /// <param name="op2">The <see cref="VekObj" /> on the right hand
        /// side of the operand.</param>
        /// <returns>
        ///    <para><see langword="true" /> if the <see paramref="op1" /> is greater than
        ///       the <see paramref="op2" />.</para>
        ///    <para>; otherwise, <see langword="false" />.</para>
        /// </returns>
        public static bool operator >(VekObj op1, VekObj op2)
        {
            if ((object)op1 == null)
                throw new ArgumentNullException("op1");
            return op1.CompareTo(op2) > 0;
        }

        /// <summary>
        /// Compares the <see paramref="op1" /> and the
        /// <see paramref="op2" />.
        /// </summary>
        /// <param name="op1">The <see cref="VekObj" /> on the left hand
        /// side of the operand.</param>
        /// <param name="op2">The <see cref="VekObj" /> on the right hand
        /// side of the operand.</param>
        /// <returns>
        ///    <para><see langword="true" /> if the <see paramref="op1" /> is greater than
        ///       or equal to the <see paramref="op2" />.</para>
        ///    <para>; otherwise, <see langword="false" />.</para>
        /// </returns>
        public static bool operator >=(VekObj op1, VekObj op2)
        {
            if ((object)op1 == null)
                throw new ArgumentNullException("op1");
            return op1.CompareTo(op2) >= 0;
        }

        /// <summary>
        /// Vypočíta vek ak je datum narodenia
        /// </summary>
        /// <param name="datumNarodenie"> Datum narodenie</param>
        /// <param name="datum">Datum</param>
        public void Calculate(DateTime datumNarodenie, DateTime datum)
        {
            pocetDni = 0;
            pocetMesiacov = 0;
            pocetRokov = 0;

            if (datumNarodenie > datum)
                return;

            pocetDni = datum.Day - datumNarodenie.Day;
            if (pocetDni < 0)
            {
                pocetDni = Math.Max(DateTime.DaysInMonth(datum.AddMonths(-1).Year, datum.AddMonths(-1).Month) - datumNarodenie.Day, 0) + datum.Day;
                pocetMesiacov = pocetMesiacov - 1;
            }

            pocetMesiacov += datum.Month - datumNarodenie.Month;
            if (pocetMesiacov < 0)
            {
                pocetMesiacov += 12;
                pocetRokov = pocetRokov - 1;
            }

            pocetRokov += datum.Year - datumNarodenie.Year;
        }

        /// <summary>
        /// Provides the implementation for <see cref="IComparable{T}" />.
        /// </summary>
        public int CompareTo(VekObj other)
        {
            if (other == (VekObj)null)
                throw new ArgumentNullException("other");

            if (PocetRokov != other.PocetRokov)
                return PocetRokov.CompareTo(other.PocetRokov);

            if (PocetMesiacov != other.PocetMesiacov)
                return PocetMesiacov.CompareTo(other.PocetMesiacov);

            if (PocetDni != other.PocetDni)
                return PocetDni.CompareTo(other.PocetDni);

            return 0;
        }

        ///<summary>
        ///Indicates whether this instance and a specified object are equal.
        ///</summary>
        ///<returns>
        ///true if <paramref name="obj"/>
        /// is a <see cref="VekObj"/> object and is equal to this instance; otherwise, 
        ///false.</returns>
        public override bool Equals(object obj)
        {
            return (obj is VekObj && Equals((VekObj)obj));
        }

        /// <summary>
        /// Provides the implementation for <see cref="IEquatable&lt;T&gt;" />.
        /// </summary>
        public bool Equals(VekObj other)
        {
            if (other == (VekObj)null)
                return false;

            return PocetRokov == other.PocetRokov && PocetMesiacov == other.PocetMesiacov && PocetDni == other.PocetDni;
        }

        ///<summary>
        ///Returns the hash code for this instance.
        ///</summary>
        ///<returns>
        ///A 32-bit signed integer that is the hash code for this instance.
        ///</returns>
        public override int GetHashCode()
        {
            return PocetRokov.GetHashCode() ^ PocetMesiacov.GetHashCode() ^ pocetDni.GetHashCode();
        }

        ///<summary>
        ///Converts the value of this instance to its equivalent string representation.
        ///</summary>
        ///<returns>
        ///The years, months and days of this instance as text, separated by commas.
        ///</returns>
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", PocetRokovText, PocetMesiacovText, PocetDniText);
        }
    }
}
