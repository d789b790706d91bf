using System;

namespace BELNEZA.Keystone
{
	/// <summary>
	/// A float kept in memory as its bit pattern XOR-ed with a random key, like SafeInt. A class,
	/// so a field of this type can hold the null that SafeFloatJsonConverter reads for a JSON null.
	/// </summary>
	public class SafeFloat
	{
		private static readonly Random _keys = new Random();

		private readonly int _key;
		private readonly int _masked;

		public SafeFloat(float value)
		{
			lock (_keys)
			{
				_key = _keys.Next(int.MinValue, int.MaxValue);
			}
			_masked = BitConverter.ToInt32(BitConverter.GetBytes(value), 0) ^ _key;
		}

		public float GetValue()
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(_masked ^ _key), 0);
		}
	}
}
