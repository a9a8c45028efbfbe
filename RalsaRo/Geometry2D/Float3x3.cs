/*
 * A 3x3 float matrix for 2D homogeneous transforms, stored row by row in a nine-element array with
 * M11, M12, M13 first. Points are row vectors [x y 1] multiplied on the left, so translation lives
 * in the third row and a * b applies a before b. Copies of the struct share one array, so each
 * setter clones the array before writing and earlier copies keep their values. default(Float3x3)
 * has no array, so build values with the constructor, Zero, Identity or FromArray.
 */
namespace RalsaRo.Geometry2D;

using System;

public struct Float3x3
{
	private float[] _values;

	public static Float3x3 Zero
	{
		get { return new Float3x3(0, 0, 0, 0, 0, 0, 0, 0, 0); }
	}

	public static Float3x3 Identity
	{
		get { return new Float3x3(1, 0, 0, 0, 1, 0, 0, 0, 1); }
	}

	public Float3x3(float v11, float v12, float v13, float v21, float v22, float v23, float v31, float v32, float v33)
	{
		this._values = new[] { v11, v12, v13, v21, v22, v23, v31, v32, v33 };
	}

	public override int GetHashCode()
	{
		int hash = 17;
		// Folds all nine values as hash*31 + value starting from 17, so the order of the elements
		// affects the hash.
		foreach (var v in _values) hash = hash * 31 + v.GetHashCode();
		return hash;
	}

	public override bool Equals(object obj)
	{
		if (!(obj is Float3x3)) return false;
		return this == (Float3x3)obj;
	}
	public static bool operator ==(Float3x3 a, Float3x3 b)
	{
		for (int i = 0; i < 9; i++) {
			if (a._values[i] != b._values[i]) return false;
		}
		return true;
	}

	public static bool operator !=(Float3x3 a, Float3x3 b)
	{
		return !(a == b);
	}

	public float[] ToArray()
	{
		// Returns a copy, so changes to the returned array do not reach the matrix.
		return (float[])this._values.Clone();
	}
	public static Float3x3 FromArray(float[] values)
	{
		if (values.Length != 9) throw new ArgumentException("Array length has to be 9");
		return new Float3x3 { _values = (float[])values.Clone() };
	}

	public float M11
	{
		get { return _values[0]; } set { _values = (float[])_values.Clone(); _values[0] = value; }
	}
	public float M12
	{
		get { return _values[1]; } set { _values = (float[])_values.Clone(); _values[1] = value; }
	}
	public float M13
	{
		get { return _values[2]; } set { _values = (float[])_values.Clone(); _values[2] = value; }
	}
	public float M21
	{
		get { return _values[3]; } set { _values = (float[])_values.Clone(); _values[3] = value; }
	}
	public float M22
	{
		get { return _values[4]; } set { _values = (float[])_values.Clone(); _values[4] = value; }
	}
	public float M23
	{
		get { return _values[5]; } set { _values = (float[])_values.Clone(); _values[5] = value; }
	}
	public float M31
	{
		get { return _values[6]; } set { _values = (float[])_values.Clone(); _values[6] = value; }
	}
	public float M32
	{
		get { return _values[7]; } set { _values = (float[])_values.Clone(); _values[7] = value; }
	}
	public float M33
	{
		get { return _values[8]; } set { _values = (float[])_values.Clone(); _values[8] = value; }
	}

	/// <summary>
	/// Row-major product: the entry at row j, column i sums a's row j times b's column i over z.
	/// </summary>
	public static Float3x3 operator *(Float3x3 a, Float3x3 b)
	{
		var res = Float3x3.Zero;
		for (int i = 0; i < 3; i++) {
			for (int j = 0; j < 3; j++) {
				for (int z = 0; z < 3; z++) {
					res._values[j * 3 + i] += a._values[j * 3 + z] * b._values[i + z * 3];
				}
			}
		}
		return res;
	}
	public static Float3x3 CreateScaling(Float2 s)
	{
		return new Float3x3(s.X, 0, 0, 0, s.Y, 0, 0, 0, 1);
	}
	/// <summary>
	/// For row vectors this gives x' = cos·x − sin·y and y' = sin·x + cos·y, the same
	/// counterclockwise turn as Double2.Rotate.
	/// </summary>
	public static Float3x3 CreateRotation(float angleRadians)
	{
		float angle = (float)Math.Cos(angleRadians);
		float angle0 = (float)Math.Sin(angleRadians);
		return new Float3x3(
			 angle, angle0, 0,
			-angle0, angle, 0,
			0, 0, 1

			);
	}

	public static Float3x3 CreateTranslation(Float2 offset)
	{
		// The offset sits in M31 and M32, so (2,3) with offset (10,20) maps to (12,23).
		return new Float3x3(1, 0, 0, 0, 1, 0, offset.X, offset.Y, 1);
	}
	/// <summary>
	/// Computes in double from the float entries. w is the reciprocal of the third column applied
	/// to [x y 1], which is 1 when that column is (0,0,1); the division only matters for projective
	/// matrices.
	/// </summary>
	public Float2 TransformCoordinate(Double2 p)
	{
		double x = _values[0 * 3] * p.X + _values[1 * 3] * p.Y + _values[2 * 3];
		double y = _values[0 * 3 + 1] * p.X + _values[1 * 3 + 1] * p.Y + _values[2 * 3 + 1];
		double w = 1f / (_values[0 * 3 + 2] * p.X + _values[1 * 3 + 2] * p.Y + _values[2 * 3 + 2]);
		return new Float2((float)(x * w), (float)(y * w));
	}
	public Float2 TransformCoordinate(Float2 p)
	{
		float x = _values[0 * 3] * p.X + _values[1 * 3] * p.Y + _values[2 * 3];
		float y = _values[0 * 3 + 1] * p.X + _values[1 * 3 + 1] * p.Y + _values[2 * 3 + 1];
		float w = 1f / (_values[0 * 3 + 2] * p.X + _values[1 * 3 + 2] * p.Y + _values[2 * 3 + 2]);
		return new Float2(x * w, y * w);
	}
}
