/*
 * Provides small row-major float matrices (2x2 and 3x3) with element access, arithmetic,
 * determinant and inverse, plus a solver that diagonalizes a symmetric 2x2 matrix by rotations.
 * SvdSolver2x2 keeps its own copy of the matrix, and Decompose runs four steps that share the
 * sigma and e arrays in order. Transpo loads M11 and M22 into sigma and M12 into e, then resets
 * the copy to identity. Diagonalize runs QL rotations that drive e to zero while accumulating them
 * into the copy, VSigma orders the values, and UndoTranspo fixes a column sign. Results are read
 * after Decompose, with sigma[i] paired to column i.
 */
using UnityEngine;

internal sealed class SvdSolver2x2
{
	/// <summary>
	/// Copy of the caller's struct. Transpo overwrites it with identity, and from then on it holds
	/// the accumulated rotations whose columns GetColumn returns.
	/// </summary>
	private Matrix2x2 m;
	/// <summary>
	/// Set true by Transpo and flipped by each column swap in VSigma; UndoTranspo acts only when it
	/// ends false.
	/// </summary>
	private bool transposed;
	/// <summary>
	/// Diagonal entries, which Diagonalize turns into the eigenvalues.
	/// </summary>
	private float[] sigma;
	/// <summary>
	/// Off-diagonal entries: e[0] starts as M12, and e[1] is scratch that ends each sweep at zero.
	/// </summary>
	private float[] e;

	internal SvdSolver2x2(Matrix2x2 m)
	{
		this.m = m;
		transposed = false;
		sigma = new float[2];
		e = new float[2];
	}
	
	/// <summary>
	/// Meaningful after Decompose for i of 0 or 1; any other index throws from the array.
	/// </summary>
	internal float GetSingularValue(int i)
	{
		return this.sigma[i];
	}
	
	/// <summary>
	/// An index other than 0 or 1 gives a zero vector, because GetElement returns 0 outside the
	/// matrix.
	/// </summary>
	internal Vector2 GetColumn(int i)
	{
		Vector2 vec = new Vector2();
		
		for (int j = 0; j < 2; j++)
		{
			vec[j] = m.GetElement(j, i);
		}
		
		return vec;
	}
	
	/// <summary>
	/// minVal true puts the smaller value first, false the larger. Example: with M11 = 2, M12 = 1,
	/// M22 = 2 and minVal false, sigma becomes 3 then 1, column 0 becomes (-0.707, -0.707) and
	/// column 1 becomes (0.707, -0.707).
	/// </summary>
	internal void Decompose(bool minVal)
	{
		this.Transpo();
		this.Diagonalize();
		this.VSigma(minVal);
		this.UndoTranspo();
	}
	
	/// <summary>
	/// M21 is never read, so the input acts as the symmetric matrix with M12 on both off-diagonals.
	/// </summary>
	private void Transpo()
	{
		this.sigma[0] = this.m.M11;
		this.sigma[1] = this.m.M22;
		
		this.e[0] = this.m.M12;
		this.e[1] = 0;
		
		// Resetting to identity lets the copy accumulate the rotations applied in Diagonalize.
		this.m.M11 = 1;
		this.m.M12 = 0;
		this.m.M21 = 0;
		this.m.M22 = 1;
		
		this.transposed = true;
	}
	
	// implicit QL iterations on the diagonal (sigma) and off-diagonal (e)
	private bool Diagonalize()
	{
		// Only low = 0 does work: for low = 1 the split search is skipped, split equals low, and
		// the loop breaks at once.
		for (int low = 0; low < 2; low++)
		{
			int iteration = 0;
			for (; iteration < 32; iteration++)
			{
				int split = low;
				// With two entries only e[0] is tested. split stays 0 when e[0] vanishes next to
				// |sigma[0]| + |sigma[1]| in float precision, which means converged; otherwise
				// split ends at 1.
				for (; split <= 0; split++)
				{
					float diagSum = Mathf.Abs(this.sigma[split]) + Mathf.Abs(this.sigma[split + 1]);
					if (Mathf.Abs(this.e[split]) + diagSum == diagSum)
					{
						break;
					}
				}
				
				if (split == low)
				{
					break;
				}
				
				// Reached only when e[low] is not negligible, so it is nonzero and the division is
				// defined.
				float shift = (this.sigma[low + 1] - this.sigma[low]) / (2f * this.e[low]);
				float radius = Mathf.Sqrt(shift * shift + 1f);
				// The sign of radius follows the sign of shift, so the two terms in the
				// denominator never cancel and its size is at least 1.
				if (shift < 0f)
				{
					shift = this.sigma[split] - this.sigma[low] + this.e[low] / (shift - radius);
				}
				else
				{
					shift = this.sigma[split] - this.sigma[low] + this.e[low] / (shift + radius);
				}
				
				float sine = 1f;
				float cosine = 1f;
				float accum = 0f;
				
				// Runs once, for i = 0. Worked case: sigma = [2, 2] and e[0] = 1 give shift 1 and
				// sine = cosine ≈ 0.707, and the sweep ends with sigma = [1, 3] and e[0] = 0.
				for (int i = split - 1; i >= low; i--)
				{
					float f = sine * this.e[i];
					float b = cosine * this.e[i];
					
					// Dividing by whichever of f and shift is larger in size keeps the ratio
					// within 1 before it is squared.
					if (Mathf.Abs(f) >= Mathf.Abs(shift))
					{
						cosine = shift / f;
						radius = Mathf.Sqrt(cosine * cosine + 1f);
						this.e[i + 1] = f * radius;
						sine = 1f / radius;
						cosine *= sine;
					}
					else
					{
						sine = f / shift;
						radius = Mathf.Sqrt(sine * sine + 1f);
						this.e[i + 1] = shift * radius;
						cosine = 1f / radius;
						sine *= cosine;
					}
					
					shift = this.sigma[i + 1] - accum;
					radius = (this.sigma[i] - shift) * sine + 2f * b * cosine;
					accum = sine * radius;
					this.sigma[i + 1] = shift + accum;
					shift = cosine * radius - b;
					
					// apply the rotation to the accumulated vectors
					for (int row = 0; row < 2; row++)
					{
						f = this.m.GetElement(row, i + 1);
						this.m.SetElement(row, i + 1, sine * this.m.GetElement(row, i) + cosine * f);
						this.m.SetElement(row, i, cosine * this.m.GetElement(row, i) - sine * f);
					}
				}
				
				// The amount added to sigma[i + 1] is taken back from sigma[low], so the trace is
				// unchanged; in the worked case sigma[1] gains 1 and sigma[0] loses 1.
				this.sigma[low] -= accum;
				this.e[low] = shift;
				this.e[split] = 0f;
			}
			
			// Returns false if e[0] is still not negligible after 32 sweeps; sigma and the copy
			// keep their last values.
			if (iteration == 32)
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Selection sort over the two values. Each swap also swaps the matching columns of the copy,
	/// so sigma[i] stays paired with column i.
	/// </summary>
	private bool VSigma(bool minVal)
	{
		for (int k = 0; k < 2; k++)
		{
			int l_init = k;
			float l_val = this.sigma[l_init];
			
			
			for (int i=k+1; i < 2; i++)
			{
				if (IsLess(this.sigma[i], l_val, minVal))
				{
					l_init = i;
					l_val = this.sigma[l_init];
				}
			}
			
			if (l_init != k)
			{
				// swap columns k and l_init of sigma and e
				
				this.sigma[l_init] = this.sigma[k];
				this.sigma[k] = l_val;
				
				// now do it for U and V 
				
				for (int i = 0; i < 2; i++)
				{
					float t = this.m.GetElement(i, k);
					this.m.SetElement(i, k, this.m.GetElement(i, l_init));
					this.m.SetElement(i, l_init, t);
				}
				// A column swap flips the sign of the determinant; the flag records an odd number
				// of swaps.
				this.transposed = !this.transposed;
			}
		}
		
		return true;
	}
	
	private void UndoTranspo()
	{
		// After a swap, negating column 0 brings the determinant back to +1, so the copy stays a
		// rotation. Its columns stay eigenvectors, because a negated eigenvector is still one.
		if (!this.transposed)
		{
			for (int i = 0; i < 2; i++)
			{
				this.m.SetElement(i, 0, -this.m.GetElement(i, 0));
			}
		}
	}
	
	/// <summary>
	/// The comparison is strict, so equal values are never swapped.
	/// </summary>
	private static bool IsLess(float x, float y, bool minVal)
	{
		if (minVal)
		{
			return x < y;
		}
		else
		{
			return x > y;
		}
	}
}

/// <summary>
/// Row-major 2x2 float matrix. Component index x maps to row x / 2 and column x % 2. Out-of-range
/// reads return 0, and out-of-range writes are ignored.
/// </summary>
[System.Reflection.DefaultMemberAttribute("Item")]
internal struct Matrix2x2
{
	internal float M11;
	internal float M12;
	internal float M21;
	internal float M22;

	internal Matrix2x2(float m1, float m2, float m3, float m4)
	{
		this.M11 = m1;
		this.M12 = m2;
		this.M21 = m3;
		this.M22 = m4;
	}

	internal static Matrix2x2 Identity()
	{
		return new Matrix2x2(1, 0, 0, 1);
	}

	internal static Matrix2x2 Zero()
	{
		return new Matrix2x2(0, 0, 0, 0);
	}

	internal float GetComponent(int x)
	{
		if (x == 0)
		{
			return this.M11;
		}
		else if (x == 1)
		{
			return this.M12;
		}
		else if (x == 2)
		{
			return this.M21;
		}
		else if (x == 3)
		{
			return this.M22;
		}
		else
		{
			return 0.0f;
		}
	}

	internal void SetComponent(int x, float s)
	{
		if (x == 0)
		{
			this.M11 = s;
		}
		else if (x == 1)
		{
			this.M12 = s;
		}
		else if (x == 2)
		{
			this.M21 = s;
		}
		else if (x == 3)
		{
			this.M22 = s;
		}
	}

	internal float GetElement(int row, int column)
	{
		if (row == 0 && column == 0)
		{
			return this.M11;
		}
		else if (row == 0 && column == 1)
		{
			return this.M12;
		}
		else if (row == 1 && column == 0)
		{
			return this.M21;
		}
		else if (row == 1 && column == 1)
		{
			return this.M22;
		}
		else
		{
			return 0.0f;
		}
	}

	internal void SetElement(int row, int column, float f)
	{
		if (row == 0 && column == 0)
		{
			this.M11 = f;
		}
		else if (row == 0 && column == 1)
		{
			this.M12 = f;
		}
		else if (row == 1 && column == 0)
		{
			this.M21 = f;
		}
		else if (row == 1 && column == 1)
		{
			this.M22 = f;
		}
	}

	public override bool Equals(object obj)
	{
		// Compares through the exact == operator below.
		return this == (Matrix2x2)obj;
	}

	public override int GetHashCode()
	{
		// Hashes the concatenated text of the four entries, in row order.
		string _hc = this.M11.ToString();
		_hc += this.M12.ToString();
		_hc += this.M21.ToString();
		_hc += this.M22.ToString();
		return _hc.GetHashCode();
	}

	internal static Matrix2x2 OuterProduct(Vector2 lhs, Vector2 rhs)
	{
		// Entry (r, c) is lhs[r] * rhs[c]; for example, (1, 2) and (3, 4) give [[3, 4], [6, 8]].
		return new Matrix2x2(lhs[0] * rhs[0], lhs[0] * rhs[1], lhs[1] * rhs[0], lhs[1] * rhs[1]);
	}

	//determinant
	internal float Determinant()
	{
		return (M11 * M22) - (M12 * M21);
	}

	internal Matrix2x2 Inverse()
	{
		Matrix2x2 _m;
		float _det = this.Determinant();

		// float.Epsilon is the smallest positive float, so only a determinant of 0 or of that size
		// takes the zero-matrix branch. For example, [[1, 2], [2, 4]] has determinant 0 and gives
		// the zero matrix instead of throwing.
		if (Mathf.Abs(_det) > float.Epsilon)
		{
			float _invDet = 1.0f / _det;

			// Swaps the diagonal and negates the off-diagonal, then scales by 1 / det; for
			// example, [[2, 0], [0, 4]] gives [[0.5, 0], [0, 0.25]].
			_m.M11 = M22 * _invDet;
			_m.M12 = -M12 * _invDet;
			_m.M21 = -M21 * _invDet;
			_m.M22 = M11 * _invDet;
		}
		else
		{
			_m.M11 = 0.0f;
			_m.M12 = 0.0f;
			_m.M21 = 0.0f;
			_m.M22 = 0.0f;
        }

		return _m;
	}

	public static bool operator == (Matrix2x2 A, Matrix2x2 B)
	{
		// Exact float comparison: entries that differ only by rounding make the matrices unequal,
		// and a NaN entry makes a matrix unequal to itself.
		return A.M11 == B.M11 &&
			A.M12 == B.M12 &&
			A.M21 == B.M21 &&
			A.M22 == B.M22;
	}

	public static bool operator != (Matrix2x2 A, Matrix2x2 B)
	{
		return !(A == B);
	}

	public static Matrix2x2 operator * (Matrix2x2 A, float b)
	{
		return new Matrix2x2(A.M11 * b, A.M12 * b, A.M21 * b, A.M22 * b);
	}

	public static Matrix2x2 operator * (float a, Matrix2x2 B)
	{
		return new Matrix2x2(B.M11 * a, B.M12 * a, B.M21 * a, B.M22 * a);
	}

	public static Matrix2x2 operator / (Matrix2x2 A, float b)
	{
		return new Matrix2x2(A.M11 / b, A.M12 / b, A.M21 / b, A.M22 / b);
	}

	public static Matrix2x2 operator * (Matrix2x2 A, Matrix2x2 B)
	{
		return new Matrix2x2(A.M11 * B.M11 + A.M12 * B.M21,
							 A.M11 * B.M12 + A.M12 * B.M22,
							 A.M21 * B.M11 + A.M22 * B.M21,
							 A.M21 * B.M12 + A.M22 * B.M22);
	}

	public static Matrix2x2 operator + (Matrix2x2 A, Matrix2x2 B)
	{
		return new Matrix2x2(A.M11 + B.M11, A.M12 + B.M12, A.M21 + B.M21, A.M22 + B.M22);
	}

	public static Matrix2x2 operator -(Matrix2x2 A, Matrix2x2 B)
	{
		return new Matrix2x2(A.M11 - B.M11, A.M12 - B.M12, A.M21 - B.M21, A.M22 - B.M22);
	}

	public static Vector2 operator *(Matrix2x2 A, Vector2 v)
	{
		return new Vector2(A.M11 * v.x + A.M12 * v.y, A.M21 * v.x + A.M22 * v.y);
	}

	/// <summary>
	/// Treats v as a row vector, so the result is v times B, which equals the transpose of B times
	/// v.
	/// </summary>
	public static Vector2 operator *(Vector2 v, Matrix2x2 B)
	{
		return new Vector2(B.M11 * v.x + B.M21 * v.y, B.M12 * v.x + B.M22 * v.y);
	}
}
/// <summary>
/// Row-major 3x3 counterpart of Matrix2x2. Component index x maps to row x / 3 and column x % 3,
/// with the same out-of-range rules.
/// </summary>
[System.Reflection.DefaultMemberAttribute("Item")]
internal struct Matrix3x3
{
	internal float M11;
	internal float M12;
	internal float M13;
	internal float M21;
	internal float M22;
	internal float M23;
	internal float M31;
	internal float M32;
	internal float M33;

	internal Matrix3x3(float m1, float m2, float m3, float m4, float m5, float m6, float m7, float m8, float m9)
	{
		this.M11 = m1;
		this.M12 = m2;
		this.M13 = m3;
		this.M21 = m4;
		this.M22 = m5;
		this.M23 = m6;
		this.M31 = m7;
		this.M32 = m8;
		this.M33 = m9;
	}

	internal static Matrix3x3 Identity()
	{
		return new Matrix3x3(1, 0, 0, 0, 1, 0, 0, 0, 1);
	}

	internal float GetComponent(int x)
	{
		if (x == 0)
		{
			return this.M11;
		}
		else if (x == 1)
		{
			return this.M12;
		}
		else if (x == 2)
		{
			return this.M13;
		}
		else if (x == 3)
		{
			return this.M21;
		}
		else if (x == 4)
		{
			return this.M22;
		}
		else if (x == 5)
		{
			return this.M23;
		}
		else if (x == 6)
		{
			return this.M31;
		}
		else if (x == 7)
		{
			return this.M32;
		}
		else if (x == 8)
		{
			return this.M33;
		}
		else
		{
			return 0.0f;
		}
	}

	internal void SetComponent(int x, float f)
	{
		if (x == 0)
		{
			this.M11 = f;
		}
		else if (x == 1)
		{
			this.M12 = f;
		}
		else if (x == 2)
		{
			this.M13 = f;
		}
		else if (x == 3)
		{
			this.M21 = f;
		}
		else if (x == 4)
		{
			this.M22 = f;
		}
		else if (x == 5)
		{
			this.M23 = f;
		}
		else if (x == 6)
		{
			this.M31 = f;
		}
		else if (x == 7)
		{
			this.M32 = f;
		}
		else if (x == 8)
		{
			this.M33 = f;
		}
	}

	internal float GetElement(int row, int column)
	{
		if (row == 0 && column == 0)
		{
			return this.M11;
		}
		else if (row == 0 && column == 1)
		{
			return this.M12;
		}
		else if (row == 0 && column == 2)
		{
			return this.M13;
		}
		else if (row == 1 && column == 0)
		{
			return this.M21;
		}
		else if (row == 1 && column == 1)
		{
			return this.M22;
		}
		else if (row == 1 && column == 2)
		{
			return this.M23;
		}
		else if (row == 2 && column == 0)
		{
			return this.M31;
		}
		else if (row == 2 && column == 1)
		{
			return this.M32;
		}
		else if (row == 2 && column == 2)
		{
			return this.M33;
		}
		else
		{
			return 0.0f;
		}
	}

	internal void SetElement(int row, int column, float f)
	{
		if (row == 0 && column == 0)
		{
			this.M11 = f;
		}
		else if (row == 0 && column == 1)
		{
			this.M12 = f;
		}
		else if (row == 0 && column == 2)
		{
			this.M13 = f;
		}
		else if (row == 1 && column == 0)
		{
			this.M21 = f;
		}
		else if (row == 1 && column == 1)
		{
			this.M22 = f;
		}
		else if (row == 1 && column == 2)
		{
			this.M23 = f;
		}
		else if (row == 2 && column == 0)
		{
			this.M31 = f;
		}
		else if (row == 2 && column == 1)
		{
			this.M32 = f;
		}
		else if (row == 2 && column == 2)
		{
			this.M33 = f;
		}
	}

	public override bool Equals(object obj)
	{
		return this == (Matrix3x3)obj;
	}

	public override int GetHashCode()
	{
		string _hc = this.M11.ToString();
		_hc += this.M12.ToString();
		_hc += this.M13.ToString();
		_hc += this.M21.ToString();
		_hc += this.M22.ToString();
		_hc += this.M23.ToString();
		_hc += this.M31.ToString();
		_hc += this.M32.ToString();
		_hc += this.M33.ToString();
		return _hc.GetHashCode();
	}

	internal static Matrix3x3 OuterProduct(Vector3 lhs, Vector3 rhs)
	{
		return new Matrix3x3(lhs[0] * rhs[0],
							 lhs[0] * rhs[1],
							 lhs[0] * rhs[2],
							 lhs[1] * rhs[0],
							 lhs[1] * rhs[1],
							 lhs[1] * rhs[2],
							 lhs[2] * rhs[0],
							 lhs[2] * rhs[1],
							 lhs[2] * rhs[2]);
	}

	/// <summary>
	/// Returns lhs times A times rhs; with the identity matrix this reduces to Vector3.Dot(lhs,
	/// rhs).
	/// </summary>
	internal float QuadraticForm(Vector3 lhs, Vector3 rhs)
	{
		return Vector3.Dot(lhs, this * rhs);
	}

	public static bool operator == (Matrix3x3 A, Matrix3x3 B)
	{
		return A.M11 == B.M11 &&
			A.M12 == B.M12 &&
			A.M13 == B.M13 &&
			A.M21 == B.M21 &&
			A.M22 == B.M22 &&
			A.M23 == B.M23 &&
			A.M31 == B.M31 &&
			A.M32 == B.M32 &&
			A.M33 == B.M33;
	}

	public static bool operator != (Matrix3x3 A, Matrix3x3 B)
	{
		return !(A == B);
	}

	public static Matrix3x3 operator * (Matrix3x3 A, float b)
	{
		return new Matrix3x3(A.M11 * b,
			A.M12 * b,
			A.M13 * b,
			A.M21 * b,
			A.M22 * b,
			A.M23 * b,
			A.M31 * b,
			A.M32 * b,
			A.M33 * b);
	}

	public static Matrix3x3 operator * (float a, Matrix3x3 B)
	{
		return new Matrix3x3(B.M11 * a,
			B.M12 * a,
			B.M13 * a,
			B.M21 * a,
			B.M22 * a,
			B.M23 * a,
			B.M31 * a,
			B.M32 * a,
			B.M33 * a);
	}

	public static Matrix3x3 operator / (Matrix3x3 A, float b)
	{
		return new Matrix3x3(A.M11 / b,
			A.M12 / b,
			A.M13 / b,
			A.M21 / b,
			A.M22 / b,
			A.M23 / b,
			A.M31 / b,
			A.M32 / b,
			A.M33 / b);
	}

	public static Matrix3x3 operator * (Matrix3x3 A, Matrix3x3 B)
	{
		return new Matrix3x3(A.M11 * B.M11 + A.M12 * B.M21 + A.M13 * B.M31,
							 A.M11 * B.M12 + A.M12 * B.M22 + A.M13 * B.M32,
							 A.M11 * B.M13 + A.M12 * B.M23 + A.M13 * B.M33,
							   
							 A.M21 * B.M11 + A.M22 * B.M21 + A.M23 * B.M31,
							 A.M21 * B.M12 + A.M22 * B.M22 + A.M23 * B.M32,
							 A.M21 * B.M13 + A.M22 * B.M23 + A.M23 * B.M33,
							   
							 A.M31 * B.M11 + A.M32 * B.M21 + A.M33 * B.M31,
							 A.M31 * B.M12 + A.M32 * B.M22 + A.M33 * B.M32,
							 A.M31 * B.M13 + A.M32 * B.M23 + A.M33 * B.M33);
	}

	public static Matrix3x3 operator + (Matrix3x3 A, Matrix3x3 B)
	{
		return new Matrix3x3(A.M11 + B.M11,
							 A.M12 + B.M12,
							 A.M13 + B.M13,
							 A.M21 + B.M21,
							 A.M22 + B.M22,
							 A.M23 + B.M23,
							 A.M31 + B.M31,
							 A.M32 + B.M32,
							 A.M33 + B.M33);
	}

	public static Matrix3x3 operator -(Matrix3x3 A, Matrix3x3 B)
	{
		return new Matrix3x3(A.M11 - B.M11,
							 A.M12 - B.M12,
							 A.M13 - B.M13,
							 A.M21 - B.M21,
							 A.M22 - B.M22,
							 A.M23 - B.M23,
							 A.M31 - B.M31,
							 A.M32 - B.M32,
							 A.M33 - B.M33);
	}

	public static Vector3 operator *(Matrix3x3 A, Vector3 vec)
	{
		return new Vector3(A.M11 * vec.x + A.M12 * vec.y + A.M13 * vec.z,
			A.M21 * vec.x + A.M22 * vec.y + A.M23 * vec.z,
			A.M31 * vec.x + A.M32 * vec.y + A.M33 * vec.z);
	}

	/// <summary>
	/// Treats a as a row vector, giving the transpose of B times a.
	/// </summary>
	public static Vector3 operator *(Vector3 a, Matrix3x3 B)
	{
		return new Vector3(B.M11 * a.x + B.M21 * a.y + B.M31 * a.z,
			B.M12 * a.x + B.M22 * a.y + B.M32 * a.z,
			B.M13 * a.x + B.M23 * a.y + B.M33 * a.z);
	}
}
