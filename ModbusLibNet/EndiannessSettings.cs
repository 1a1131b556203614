/*
 * Holds three Endianness choices for byte, word and dword order, where Default means "not set".
 * Override layers another settings object over this one field by field and returns a new instance.
 * GetConverter turns any remaining Default into Big before it builds a Converter. Equality and
 * hashing compare all three fields, so instances with the same orders are interchangeable as
 * dictionary keys.
 */
using System;
using System.Collections.Generic;

namespace ModbusLibNet
{
	/// <summary>
	/// Endianness Settings
	/// </summary>
	public class EndiannessSettings : IEquatable<EndiannessSettings>
	{
		Endianness byteOrder;
		Endianness wordOrder;
		Endianness dwordOrder;

		public EndiannessSettings(Endianness byteOrder = Endianness.Default, Endianness wordOrder = Endianness.Default, Endianness dwordOrder = Endianness.Default)
		{
			this.ByteOrder = byteOrder;
			this.WordOrder = wordOrder;
			this.DwordOrder = dwordOrder;
		}

		/// <summary>
		/// Byte Order
		/// </summary>
		public Endianness ByteOrder { get => byteOrder; set => byteOrder = value; }

		/// <summary>
		/// Word Order
		/// </summary>
		public Endianness WordOrder { get => wordOrder; set => wordOrder = value; }

		/// <summary>
		/// DWord Order
		/// </summary>
		public Endianness DwordOrder { get => dwordOrder; set => dwordOrder = value; }

		/// <summary>
		/// Create a copy of Settings and Override with the non-default settings
		/// </summary>
		public EndiannessSettings Override(EndiannessSettings overrideSettings)
		{
			// Each field falls back on its own. For example, this = (Little, Big, Default)
			// overridden by (Default, Default, Little) gives (Little, Big, Little).
			// overrideSettings must be non-null, and neither input object is changed.
			Endianness wo = overrideSettings.ByteOrder != Endianness.Default ? overrideSettings.ByteOrder : ByteOrder;
			Endianness word = overrideSettings.WordOrder != Endianness.Default ? overrideSettings.WordOrder : WordOrder;
			Endianness dw = overrideSettings.DwordOrder != Endianness.Default ? overrideSettings.DwordOrder : DwordOrder;

			return new EndiannessSettings(wo, word, dw);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			if (obj is null || !(obj is EndiannessSettings))
				return false;

			EndiannessSettings other = (EndiannessSettings)obj;
			if (ByteOrder != other.ByteOrder)
				return false;
			if (WordOrder != other.WordOrder)
				return false;
			if (DwordOrder != other.DwordOrder)
				return false;

			return true;
		}

		public bool Equals(EndiannessSettings other)
		{
			if (other is null)
				return false;
			if (ByteOrder != other.ByteOrder)
				return false;
			if (WordOrder != other.WordOrder)
				return false;
			if (DwordOrder != other.DwordOrder)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			// Mixes the three enum hashes with a fixed seed and multiplier, so equal settings
			// always produce equal hashes, as Equals requires.
			var hashCode = 636958921;
			hashCode = hashCode * -1521134295 + ByteOrder.GetHashCode();
			hashCode = hashCode * -1521134295 + WordOrder.GetHashCode();
			hashCode = hashCode * -1521134295 + DwordOrder.GetHashCode();

			return hashCode;
		}

		/// <summary>
		/// EqualityComparer.Default handles null on either side before it calls
		/// Equals(EndiannessSettings), so two nulls compare equal and one null compares unequal.
		/// </summary>
		public static bool operator ==(EndiannessSettings left, EndiannessSettings right) =>  EqualityComparer<EndiannessSettings>.Default.Equals(left, right);

		public static bool operator !=(EndiannessSettings left, EndiannessSettings right) => !(left == right);

		internal Converter GetConverter()
		{
			// Default resolves to Big at this point, so settings with nothing set convert as
			// big-endian at every level.
			var byteEndianness = ByteOrder != Endianness.Default ? ByteOrder : Endianness.Big;
			var wordEndianness = WordOrder != Endianness.Default ? WordOrder : Endianness.Big;
			var dwordEndianness = DwordOrder != Endianness.Default ? DwordOrder : Endianness.Big;

			return new Converter(byteEndianness, wordEndianness, dwordEndianness);
		}
	}
}
