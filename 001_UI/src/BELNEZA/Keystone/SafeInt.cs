using System;

namespace BELNEZA.Keystone
{
	/// <summary>
	/// An int kept in memory XOR-ed with a random key of its own, so a memory scanner searching for
	/// the plain value does not find it. Converts implicitly to and from int, so arithmetic and
	/// ordering work on the plain value and a result assigned back is stored under a new key.
	/// </summary>
	public class SafeInt : IComparable<SafeInt>
	{
		/// <summary>
		/// Shared by every instance; values may be built off the main thread (JSON), hence the lock.
		/// </summary>
		private static readonly Random _keys = new Random();

		private readonly int _key;
		private readonly int _masked;

		public SafeInt(int value)
		{
			lock (_keys)
			{
				_key = _keys.Next(int.MinValue, int.MaxValue);
			}
			_masked = value ^ _key;
		}

		public int GetValue()
		{
			return _masked ^ _key;
		}

		/// <summary>
		/// A null other sorts first, as strings do.
		/// </summary>
		public int CompareTo(SafeInt other)
		{
			if ((object)other == null)
			{
				return 1;
			}
			return GetValue().CompareTo(other.GetValue());
		}

		public override string ToString()
		{
			return GetValue().ToString();
		}

		public override bool Equals(object obj)
		{
			SafeInt other = obj as SafeInt;
			return (object)other != null && other.GetValue() == GetValue();
		}

		public override int GetHashCode()
		{
			return GetValue();
		}

		public static implicit operator SafeInt(int value)
		{
			return new SafeInt(value);
		}

		public static implicit operator int(SafeInt value)
		{
			// A field never assigned reads 0, as the value type it stands for would.
			return (object)value == null ? 0 : value.GetValue();
		}

		/// <summary>
		/// Compares values, not references; two nulls are equal.
		/// </summary>
		public static bool operator ==(SafeInt a, SafeInt b)
		{
			if ((object)a == null || (object)b == null)
			{
				return (object)a == (object)b;
			}
			return a.GetValue() == b.GetValue();
		}

		public static bool operator !=(SafeInt a, SafeInt b)
		{
			return !(a == b);
		}
	}
}
