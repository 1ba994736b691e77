/*
 * A mutable four-component float vector with arithmetic, comparisons, text round-tripping and a
 * designer type converter. Each arithmetic operation comes in a form that builds and returns a new
 * value, and most also have a "To" form that writes into a caller-supplied ref result. The
 * operators all delegate to the returning forms. ToString writes an attribute-style text that
 * Parse, TryParse and the nested converter read back, so changing that layout means changing the
 * pattern in both parse methods too. Normalize, the Set methods and the Zero methods change the
 * struct in place, so they affect only the variable they are called on.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Collections.Generic;

namespace Math3D
{
    [Serializable()]
    [TypeConverter(typeof(Vector4F.Vector4FConverter))]
    [DefaultMember("Item")]
    internal struct Vector4F : ICloneable
    {


        #region Constructors
        internal Vector4F(float x, float y, float z, float w)
        {
            mfX = x;
            mfY = y;
            mfZ = z;
            mfW = w;
        }
        /// <summary>
        /// Reads indices 0 to 3 only. Extra elements are ignored, and an array shorter than four
        /// throws IndexOutOfRangeException.
        /// </summary>
        internal Vector4F(float[] arr)
        {
            mfX = arr[0];
            mfY = arr[1];
            mfZ = arr[2];
            mfW = arr[3];
        }

        /// <summary>
        /// Uses the same layout as the array constructor. A list with fewer than four items throws
        /// ArgumentOutOfRangeException from its indexer. The explicit List&lt;float&gt; conversion
        /// further down produces a list this constructor accepts.
        /// </summary>
        internal Vector4F(List<float> arr)
        {
            mfX = arr[0];
            mfY = arr[1];
            mfZ = arr[2];
            mfW = arr[3];
        }


        /// <summary>
        /// Copies the four components one by one; because the struct is a value type, plain
        /// assignment gives the same result.
        /// </summary>
        internal Vector4F(Vector4F v)
        {
            mfX = v.GetX();
            mfY = v.GetY();
            mfZ = v.GetZ();
            mfW = v.GetW();
        }
        /// <summary>
        /// These are static readonly fields of a mutable struct. Calling a mutating method such as
        /// Normalize or SetX directly on one of them acts on a temporary copy and leaves the stored
        /// value unchanged.
        /// </summary>
        internal static readonly Vector4F Zero = new Vector4F(0, 0, 0, 0);
        internal static readonly Vector4F XAxis = new Vector4F(1, 0, 0, 0);
        internal static readonly Vector4F YAxis = new Vector4F(0, 1, 0, 0);
        internal static readonly Vector4F ZAxis = new Vector4F(0, 0, 1, 0);
        internal static readonly Vector4F WAxis = new Vector4F(0, 0, 0, 1);
        #endregion

        #region X, Y, Z
        internal float GetX()
        {
            return mfX;
        }
        internal void SetX(float value)
        {
            mfX = value;
        }
        internal float GetY()
        {
            return mfY;
        }
        internal void SetY(float value)
        {
            mfY = value;
        }
        internal float GetZ()
        {
            return mfZ;
        }
        internal void SetZ(float value)
        {
            mfZ = value;
        }
        internal float GetW()
        {
            return mfW;
        }
        internal void SetW(float value)
        {
            mfW = value;
        }
        #endregion

        #region ICloneable methods
        /// <summary>
        /// Returns a boxed new copy; Copy below returns the same value unboxed.
        /// </summary>
        object ICloneable.Clone()
        {
            return new Vector4F(this);
        }
        internal Vector4F Copy()
        {
            return new Vector4F(this);
        }
        #endregion

        #region Other class methods.
        /// <summary>
        /// The pattern needs the attributes in X, Y, Z, W order, with single spaces and double
        /// quotes, exactly as ToString writes them. Anything after the W attribute, including the
        /// closing tag, is ignored, and the match may start anywhere in the string. Each captured
        /// text goes through float.Parse with the current culture, which is the culture
        /// string.Format uses in ToString.
        /// </summary>
        internal static Vector4F Parse(string str)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
                @"<Vector4F X=""(?<X>[^""]+)"" Y=""(?<Y>[^""]+)"" Z=""(?<Z>[^""]+)"" W=""(?<W>[^""]+)""",
                System.Text.RegularExpressions.RegexOptions.Singleline);
            System.Text.RegularExpressions.Match match = regex.Match(str);
            if (match.Success)
            {
                return new Vector4F(
                    float.Parse(match.Result("${X}")),
                    float.Parse(match.Result("${Y}")),
                    float.Parse(match.Result("${Z}")),
                    float.Parse(match.Result("${W}"))
                    );
            }
            // Reached only when the pattern does not match; a matched text that float.Parse
            // rejects throws from float.Parse instead.
            throw (new InvalidFormatException("Input string is not formatted correctly."));
        }
        /// <summary>
        /// Returns false and sets rtn to Zero only when the pattern fails to match. Once it
        /// matches, the captured texts go through float.Parse exactly as in Parse.
        /// </summary>
        internal static bool TryParse(string str, out Vector4F rtn)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
                @"<Vector4F X=""(?<X>[^""]+)"" Y=""(?<Y>[^""]+)"" Z=""(?<Z>[^""]+)"" W=""(?<W>[^""]+)""",
                System.Text.RegularExpressions.RegexOptions.Singleline);
            System.Text.RegularExpressions.Match match = regex.Match(str);
            if (match.Success)
            {
                rtn = new Vector4F(
                    float.Parse(match.Result("${X}")),
                    float.Parse(match.Result("${Y}")),
                    float.Parse(match.Result("${Z}")),
                    float.Parse(match.Result("${W}"))
                    );
                return true;
            }
            rtn = Vector4F.Zero;
            return false;
        }
        #endregion

        #region Static Methods.
        internal static Vector4F Add(Vector4F v1, Vector4F v2)
        {
            return new Vector4F(v1.GetX() + v2.GetX(), v1.GetY() + v2.GetY(), v1.GetZ() + v2.GetZ(), v1.GetW() + v2.GetW());
        }
        internal static Vector4F AddScalar(Vector4F v, float f)
        {
            return new Vector4F(v.GetX() + f, v.GetY() + f, v.GetZ() + f, v.GetW() + f);
        }
        /// <summary>
        /// The inputs arrive by value, so passing the same variable as v1 and as result still reads
        /// the old components. For example, AddTo(a, b, ref a) with a=(1,2,3,4) and b=(1,1,1,1)
        /// leaves a=(2,3,4,5). The same holds for every To method below.
        /// </summary>
        internal static void AddTo(Vector4F v1, Vector4F v2, ref Vector4F result)
        {
            result.SetX(v1.GetX() + v2.GetX());
            result.SetY(v1.GetY() + v2.GetY());
            result.SetZ(v1.GetZ() + v2.GetZ());
            result.SetW(v1.GetW() + v2.GetW());
        }
        internal static void AddScalarTo(Vector4F v, float f, ref Vector4F result)
        {
            result.SetX(v.GetX() + f);
            result.SetY(v.GetY() + f);
            result.SetZ(v.GetZ() + f);
            result.SetW(v.GetW() + f);
        }

        internal static Vector4F Subtract(Vector4F v1, Vector4F v2)
        {
            return new Vector4F(v1.GetX() - v2.GetX(), v1.GetY() - v2.GetY(), v1.GetZ() - v2.GetZ(), v1.GetW() - v2.GetW());
        }
        internal static Vector4F SubtractScalar(Vector4F v, float f)
        {
            return new Vector4F(v.GetX() - f, v.GetY() - f, v.GetZ() - f, v.GetW() - f);
        }
        /// <summary>
        /// Subtracts each component from f, the reverse of SubtractScalar: f=10 and v=(1,2,3,4)
        /// give (9,8,7,6).
        /// </summary>
        internal static Vector4F SubtractFromScalar(float f, Vector4F v)
        {
            return new Vector4F(f - v.GetX(), f - v.GetY(), f - v.GetZ(), f - v.GetW());
        }
        internal static void SubtractTo(Vector4F v1, Vector4F v2, ref Vector4F result)
        {
            result.SetX(v1.GetX() - v2.GetX());
            result.SetY(v1.GetY() - v2.GetY());
            result.SetZ(v1.GetZ() - v2.GetZ());
            result.SetW(v1.GetW() - v2.GetW());
        }
        internal static void SubtractScalarTo(Vector4F v, float f, ref Vector4F result)
        {
            result.SetX(v.GetX() - f);
            result.SetY(v.GetY() - f);
            result.SetZ(v.GetZ() - f);
            result.SetW(v.GetW() - f);
        }
        internal static void SubtractFromScalarTo(float f, Vector4F v, ref Vector4F result)
        {
            result.SetX(f - v.GetX());
            result.SetY(f - v.GetY());
            result.SetZ(f - v.GetZ());
            result.SetW(f - v.GetW());
        }

        /// <summary>
        /// Division is component-wise float division. A zero divisor component gives an infinity or
        /// NaN in that slot rather than an exception, unlike Normalize.
        /// </summary>
        internal static Vector4F Divide(Vector4F v1, Vector4F v2)
        {
            return new Vector4F(v1.GetX() / v2.GetX(), v1.GetY() / v2.GetY(), v1.GetZ() / v2.GetZ(), v1.GetW() / v2.GetW());
        }
        internal static Vector4F DivideScalar(Vector4F v, float f)
        {
            return new Vector4F(v.GetX() / f, v.GetY() / f, v.GetZ() / f, v.GetW() / f);
        }
        /// <summary>
        /// Divides f by each component: f=1 and v=(2,4,0.5,1) give (0.5,0.25,2,1).
        /// </summary>
        internal static Vector4F ScalarDivide(float f, Vector4F v)
        {
            return new Vector4F(f / v.GetX(), f / v.GetY(), f / v.GetZ(), f / v.GetW());
        }
        internal static void DivideTo(Vector4F v1, Vector4F v2, ref Vector4F result)
        {
            result.SetX(v1.GetX() / v2.GetX());
            result.SetY(v1.GetY() / v2.GetY());
            result.SetZ(v1.GetZ() / v2.GetZ());
            result.SetW(v1.GetW() / v2.GetW());
        }
        internal static void DivideScalarTo(Vector4F v, float f, ref Vector4F result)
        {
            result.SetX(v.GetX() / f);
            result.SetY(v.GetY() / f);
            result.SetZ(v.GetZ() / f);
            result.SetW(v.GetW() / f);
        }
        internal static void ScalarDivideTo(float f, Vector4F v, ref Vector4F result)
        {
            result.SetX(f / v.GetX());
            result.SetY(f / v.GetY());
            result.SetZ(f / v.GetZ());
            result.SetW(f / v.GetW());
        }

        /// <summary>
        /// Multiplication takes only a scalar, which is why both * operators take one float
        /// operand.
        /// </summary>
        internal static Vector4F Multiply(Vector4F v, float f)
        {
            return new Vector4F(v.GetX() * f, v.GetY() * f, v.GetZ() * f, v.GetW() * f);
        }
        internal static void MultiplyTo(Vector4F v, float f, ref Vector4F result)
        {
            result.SetX(v.GetX() * f);
            result.SetY(v.GetY() * f);
            result.SetZ(v.GetZ() * f);
            result.SetW(v.GetW() * f);
        }

        /// <summary>
        /// result = Cross product between v1 and v2.
        /// </summary>
        /// <param name="v1">Vector1.</param>
        /// <param name="v2">Vector2.</param>
        /// <returns>Cross product between v1 and v2.</returns>
        internal static Vector4F Cross(Vector4F v1, Vector4F v2)
        {
            // Only X, Y and Z take part, and the result's W is always set to 1 whatever the
            // inputs' W. For example, XAxis crossed with YAxis gives (0, 0, 1, 1).
            return new Vector4F(
                ((v1.GetY() * v2.GetZ()) - (v2.GetY() * v1.GetZ())),
                ((v1.GetZ() * v2.GetX()) - (v2.GetZ() * v1.GetX())),
                ((v1.GetX() * v2.GetY()) - (v2.GetX() * v1.GetY())),
                1.0F);
        }

        /// <summary>
        /// result = Dot product between v1 and v2.
        /// </summary>
        /// <param name="v1">Vector1</param>
        /// <param name="v2">Vector2</param>
        /// <returns>result = DotProduct</returns>
        internal static float Dot(Vector4F v1, Vector4F v2)
        {
            // Unlike Cross, W is included, so two vectors with W=1 add 1 to the result on top of
            // their X, Y and Z terms.
            return v1.GetX() * v2.GetX() + v1.GetY() * v2.GetY() + v1.GetZ() * v2.GetZ() + v1.GetW() * v2.GetW();
        }

        internal static Vector4F Negate(Vector4F v)
        {
            return new Vector4F(-v.GetX(), -v.GetY(), -v.GetZ(), -v.GetW());
        }

        /// <summary>
        /// Uses a fixed absolute tolerance per component that is not scaled to the magnitudes, so
        /// large values compare nearly equal only when their difference is that small.
        /// </summary>
        internal static bool NearlyEquals(Vector4F v1, Vector4F v2)
        {
            return NearlyEqualsWithin(v1, v2, 0.00000047683716f);
        }
        /// <summary>
        /// Each component difference must be within epsilon, inclusive, and one component outside
        /// fails the whole test. A NaN component always fails, because any comparison with NaN is
        /// false.
        /// </summary>
        internal static bool NearlyEqualsWithin(Vector4F v1, Vector4F v2, float epsilon)
        {
            return Math.Abs(v1.GetX() - v2.GetX()) <= epsilon && Math.Abs(v1.GetY() - v2.GetY()) <= epsilon
                && Math.Abs(v1.GetZ() - v2.GetZ()) <= epsilon && Math.Abs(v1.GetW() - v2.GetW()) <= epsilon;
        }
        #endregion

        #region Functions.
        internal void Normalize()
        {
            // Length covers all four components, so W changes the divisor. For example, (3, 0, 4,
            // 0) has length 5 and becomes (0.6, 0, 0.8, 0), while (3, 0, 4, 1) has length √26 and
            // gives a different result.
            float magnitude = Length();
            // Only an exact zero length throws, and in that case the vector is left unchanged.
            if (magnitude == 0)
            {
                throw new DivideByZeroException("Magnitude is zero.");
            }
            mfX /= magnitude;
            mfY /= magnitude;
            mfZ /= magnitude;
            mfW /= magnitude;
        }
        internal float Length()
        {
            // The sum of squares is formed in float before the Math.Sqrt call, so components whose
            // squares exceed the float range make the length infinity.
            return (float)Math.Sqrt((mfX * mfX) + (mfY * mfY) + (mfZ * mfZ) + (mfW * mfW));
        }
        internal float LengthSquared()
        {
            // Skips the square root; lengths and squared lengths sort in the same order, so this
            // is enough for comparing lengths.
            return (mfX * mfX) + (mfY * mfY) + (mfZ * mfZ) + (mfW * mfW);
        }
        /// <summary>
        /// Each component goes through MathHelper.ChooseWithinTolerance with 0 and tolerance, so a
        /// component closer to 0 than tolerance becomes 0.
        /// </summary>
        internal void ZeroComponentsWithin(float tolerance)
        {
            mfX = MathHelper.ChooseWithinTolerance(mfX, 0, tolerance);
            mfY = MathHelper.ChooseWithinTolerance(mfY, 0, tolerance);
            mfZ = MathHelper.ChooseWithinTolerance(mfZ, 0, tolerance);
            mfW = MathHelper.ChooseWithinTolerance(mfW, 0, tolerance);
        }
        /// <summary>
        /// Works in place through MathHelper.SelectIfNearlyEqual against 0, with no caller-given
        /// tolerance, unlike ZeroComponentsWithin.
        /// </summary>
        internal void ZeroNearlyZeroComponents()
        {
            mfX = MathHelper.SelectIfNearlyEqual(mfX, 0);
            mfY = MathHelper.SelectIfNearlyEqual(mfY, 0);
            mfZ = MathHelper.SelectIfNearlyEqual(mfZ, 0);
            mfW = MathHelper.SelectIfNearlyEqual(mfW, 0);
        }
        #endregion

        #region Operator Overloading.
        public override int GetHashCode()
        {
            // XOR ignores component order, so vectors that permute the same values share a hash
            // code, for example (1, 2, 0, 0) and (2, 1, 0, 0).
            return mfX.GetHashCode() ^ mfY.GetHashCode() ^ mfZ.GetHashCode() ^ mfW.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is Vector4F)
            {
                Vector4F v = (Vector4F)obj;
                // Uses exact float equality per component; NearlyEquals is the tolerant test. A
                // vector with a NaN component is not equal even to itself.
                return this.mfX == v.GetX() && this.mfY == v.GetY() && this.mfZ == v.GetZ() && this.mfW == v.GetW();
            }
            return false;
        }
        public override string ToString()
        {
            // Parse and TryParse read this layout back; their pattern ignores the trailing spaces
            // and "/>".
            string format = @"<Vector4F X=""{0}"" Y=""{1}"" Z=""{2}"" W=""{3}""   />";
            return string.Format(format, mfX, mfY, mfZ, mfW);
        }
        public static bool operator ==(Vector4F v1, Vector4F v2)
        {
            // Object.Equals boxes both operands and ends up in the Equals override above, so ==
            // follows the same exact-match rule.
            return Object.Equals(v1, v2);
        }
        public static bool operator !=(Vector4F v1, Vector4F v2)
        {
            return !Object.Equals(v1, v2);
        }
        /// <summary>
        /// Every component must satisfy the comparison, so these operators give no total order. For
        /// (1, 5, 0, 0) against (2, 3, 0, 0), neither &lt; nor &gt;= is true.
        /// </summary>
        public static bool operator >(Vector4F v1, Vector4F v2)
        {
            return (v1.mfX > v2.mfX && v1.mfY > v2.mfY && v1.mfZ > v2.mfZ && v1.mfW > v2.mfW);
        }
        public static bool operator <(Vector4F v1, Vector4F v2)
        {
            return (v1.mfX < v2.mfX && v1.mfY < v2.mfY && v1.mfZ < v2.mfZ && v1.mfW < v2.mfW);
        }
        public static bool operator >=(Vector4F v1, Vector4F v2)
        {
            return (v1.mfX >= v2.mfX && v1.mfY >= v2.mfY && v1.mfZ >= v2.mfZ && v1.mfW >= v2.mfW);
        }
        public static bool operator <=(Vector4F v1, Vector4F v2)
        {
            return (v1.mfX <= v2.mfX && v1.mfY <= v2.mfY && v1.mfZ <= v2.mfZ && v1.mfW <= v2.mfW);
        }
        public static Vector4F operator -(Vector4F v)
        {
            return Vector4F.Negate(v);
        }
        public static Vector4F operator +(Vector4F v1, Vector4F v2)
        {
            return Vector4F.Add(v1, v2);
        }
        public static Vector4F operator +(Vector4F v, float f)
        {
            return Vector4F.AddScalar(v, f);
        }
        public static Vector4F operator +(float f, Vector4F v)
        {
            return Vector4F.AddScalar(v, f);
        }
        public static Vector4F operator -(Vector4F v1, Vector4F v2)
        {
            return Vector4F.Subtract(v1, v2);
        }
        public static Vector4F operator -(Vector4F v, float f)
        {
            return Vector4F.SubtractScalar(v, f);
        }
        public static Vector4F operator -(float f, Vector4F v)
        {
            // Order matters here: f - v subtracts each component from f, whereas v - f above
            // subtracts f from each component.
            return Vector4F.SubtractFromScalar(f, v);
        }
        public static Vector4F operator *(Vector4F v, float f)
        {
            return Vector4F.Multiply(v, f);
        }
        public static Vector4F operator *(float f, Vector4F v)
        {
            return Vector4F.Multiply(v, f);
        }
        public static Vector4F operator /(Vector4F v, float f)
        {
            return Vector4F.DivideScalar(v, f);
        }
        /// <summary>
        /// Divides f by each component, the reverse of v / f.
        /// </summary>
        public static Vector4F operator /(float f, Vector4F v)
        {
            return Vector4F.ScalarDivide(f, v);
        }        
        /// <summary>
        /// Indices 0 to 3 map to X, Y, Z and W; any other index throws IndexOutOfRangeException.
        /// </summary>
        internal float GetComponent(int index)
        {
            switch (index)
            {
                case 0:
                    return mfX;
                case 1:
                    return mfY;
                case 2:
                    return mfZ;
                case 3:
                    return mfW;
                default:
                    throw (new IndexOutOfRangeException());
            }
        }
        /// <summary>
        /// Uses the same index mapping as GetComponent and changes only the variable it is called
        /// on.
        /// </summary>
        internal void SetComponent(int index, float value)
        {
            switch (index)
            {
                case 0:
                    mfX = value;
                    break;
                case 1:
                    mfY = value;
                    break;
                case 2:
                    mfZ = value;
                    break;
                case 3:
                    mfW = value;
                    break;
                default:
                    throw (new IndexOutOfRangeException());
            }
        }
        
        /// <summary>
        /// Each conversion builds a new collection in X, Y, Z, W order, which the array and List
        /// constructors read back.
        /// </summary>
        public static explicit operator float[](Vector4F v)
        {
            float[] rtn = new float[4];
            rtn[0] = v.GetX();
            rtn[1] = v.GetY();
            rtn[2] = v.GetZ();
            rtn[3] = v.GetW();
            return rtn;
        }
        public static explicit operator List<float>(Vector4F v)
        {
            List<float> rtn = new List<float>(4);
            rtn.Add(v.GetX());
            rtn.Add(v.GetY());
            rtn.Add(v.GetZ());
            rtn.Add(v.GetW());
            return rtn;
        }
        public static explicit operator LinkedList<float>(Vector4F v)
        {
            LinkedList<float> rtn = new LinkedList<float>();
            rtn.AddLast(v.GetX());
            rtn.AddLast(v.GetY());
            rtn.AddLast(v.GetZ());
            rtn.AddLast(v.GetW());
            return rtn;
        }
        #endregion

        #region Variable Declarations.
        // ReSharper disable InconsistentNaming
        private float mfX;
        private float mfY;
        private float mfZ;
        private float mfW;
        // ReSharper restore InconsistentNaming
        #endregion

        internal sealed class Vector4FConverter : ExpandableObjectConverter
        {
            public Vector4FConverter()
            {

            }
            /// <summary>
            /// Strings are accepted in both directions, so the value can be shown and edited as the
            /// text ToString produces.
            /// </summary>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                {
                    return true;
                }
                return base.CanConvertFrom(context, sourceType);
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    return true;
                }
                return base.CanConvertTo(context, destinationType);
            }
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string) && value is Vector4F)
                {
                    return ((Vector4F)value).ToString();
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                if (value.GetType() == typeof(string))
                {
                    // Strings go through Parse, so text that does not match its pattern surfaces
                    // as Parse's exception.
                    return Vector4F.Parse((string)value);
                }
                return base.ConvertFrom(context, culture, value);
            }
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                StandardValuesCollection svc;
                // Offers the five static vectors as standard values. GetStandardValuesExclusive is
                // not overridden and keeps the base result of false, so other values can still be
                // entered.
                svc = new StandardValuesCollection(new Object[]{ 
                Vector4F.Zero, Vector4F.XAxis, Vector4F.YAxis, Vector4F.ZAxis, Vector4F.WAxis});
                return svc;
            }
        }//end class


    }//end struct
}//end namespace
