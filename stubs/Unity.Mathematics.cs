// A plain stand-in for the int2 and int3 types of Unity.Mathematics that the game's scripts use. It
// is not Unity.
using System;

namespace Unity.Mathematics
{
	public struct int2 : IEquatable<int2>
	{
		public int x, y;
		public int2(int x, int y) { this.x = x; this.y = y; }
		public static implicit operator int2(int v) => new int2(v, v);
		public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
		public bool Equals(int2 other) => x == other.x && y == other.y;
		public override bool Equals(object other) => other is int2 value && Equals(value);
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"int2({x}, {y})";
	}

	public struct int3
	{
		public int x, y, z;
		public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
	}
}
