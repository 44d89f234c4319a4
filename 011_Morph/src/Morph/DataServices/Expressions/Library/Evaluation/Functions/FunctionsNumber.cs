// ReSharper disable All
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    /// <summary>
    /// Class <c>FunctionsNumber</c> contains the evaluation functions for all number formulas.
    /// </summary>
    public static partial class FunctionsNumber
    {
        /// <summary>Converts decimal to number.</summary>
        public static Cell double2number(double x) =>
            (x >= Convert.ToDouble(Decimal.MinValue) && x <= Convert.ToDouble(Decimal.MaxValue))
            ? Cell.NewNumber(Convert.ToDecimal(x))
            : Cell.NewError($"Double {x} cannot be represented.");

        /// <summary>Gets value for NUMPI.</summary>
        public static Decimal PI
            => new Decimal(1102470953, 185874565, 1703060790, false, 28);

        /// <summary>
        /// Pi value.
        /// </summary>
        public static Cell NumPi => MathConstants.PiCell;
        #region absolute value function
        /// <summary>
        /// Evaluates ABS formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funAbs(Cell _arg1)
        {
            // The cast to Cell.Number is only reached after IsNumber has confirmed the union case.
            // Any other kind of cell falls through to the error result. Decimal's range is
            // symmetric around zero, so Math.Abs cannot overflow even for Decimal.MinValue.
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                return Cell.NewNumber(Math.Abs(x));
            }

            return Cell.NewError("Invalid argument for ABS");
        }

        #endregion
        #region sign function
        /// <summary>
        /// Evaluates SIGN formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funSign(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // Maps any positive value to 1, any negative value to -1 and zero to 0. For
                // example, -0.003 gives -1 and 42.7 gives 1. The int literals are widened to
                // decimal by the conditional expression.
                Decimal y = (x > Decimal.Zero ? 1 : (x < Decimal.Zero ? -1 : 0));
                return Cell.NewNumber(y);
            }
            return Cell.NewError("Invalid argument for SIGN");
        }
        #endregion
        #region floor function
        /// <summary>
        /// Evaluates FLOOR formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funFloor(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // Decimal.Floor rounds toward negative infinity, so 2.5 becomes 2 and -2.5 becomes
                // -3.
                return Cell.NewNumber(Decimal.Floor(x));
            }
            return Cell.NewError("Invalid argument for FLOOR");
        }
        #endregion
        #region ceiling function
        /// <summary>
        /// Evaluates CEILING formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funCeiling(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // Decimal.Ceiling rounds toward positive infinity, so 2.5 becomes 3 and -2.5
                // becomes -2.
                return Cell.NewNumber(Decimal.Ceiling(x));
            }
            return Cell.NewError("Invalid argument for CEILING");
        }
        #endregion
        #region min function
        /// <summary>
        /// Evaluates MIN formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funMin(Cell _arg1_0, Cell _arg1_1)
        {
            // Both arguments must be numbers. If either one is text, boolean or an error cell, the
            // result is the same generic error.
            if (true && _arg1_0.IsNumber && _arg1_1.IsNumber)
            {
                // The operands are read in reverse order, which does not matter because Math.Min
                // is symmetric.
                decimal y = ((Cell.Number)_arg1_1).Item;
                decimal x = ((Cell.Number)_arg1_0).Item;
                return Cell.NewNumber(Math.Min(x, y));
            }
            return Cell.NewError("Invalid args for MIN");
        }

        #endregion
        #region max function
        /// <summary>
        /// Evaluates MAX formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funMax(Cell _arg1_0, Cell _arg1_1)
        {
            // As in MIN, a single non-number argument is enough to produce the error.
            if (true && _arg1_0.IsNumber && _arg1_1.IsNumber)
            {
                decimal y = ((Cell.Number)_arg1_1).Item;
                decimal x = ((Cell.Number)_arg1_0).Item;
                return Cell.NewNumber(Math.Max(x, y));
            }
            return Cell.NewError("Invalid args for MAX");
        }
        #endregion
        #region random number generator
        /// <summary>
        /// Random number generator.
        /// </summary>
        public static Random RandomSource => MathConstants.RandomSource;

        internal static decimal Tolerance => MathConstants.MaxIntDecimal;

        internal static decimal Increment => MathConstants.MinIntDecimal;
        #endregion
        #region square root function
        /// <summary>
        /// Evaluates SQRT formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funSqrt(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                // Zero passes this test and yields 0. Negative numbers skip the inner block and
                // reach the shared error below. Non-number cells reach that same error as well.
                if (((Cell.Number)_arg1).Item >= Decimal.Zero)
                {
                    decimal x = ((Cell.Number)_arg1).Item;
                    // The root is computed in double and converted back to decimal, so the result
                    // carries only double precision, roughly 15 to 17 significant digits. It is
                    // not the full 28 digits of decimal.
                    return Cell.NewNumber(Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(x))));
                }
            }
            return Cell.NewError("Square Root error - Number is negative");
        }
        #endregion
        #region square function
        /// <summary>
        /// Evaluates SQUARE formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funSquare(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                try
                {
                    // Decimal multiplication throws OverflowException when the product passes
                    // about 7.9e28. For example, x = 1e15 gives 1e30, which the catch below turns
                    // into an error cell.
                    return Cell.NewNumber((x * x));
                }
                catch (OverflowException)
                {
                    return Cell.NewError("Result of SQUARE cannot be represented");
                }
            }
            return Cell.NewError("Invalid argument for SQUARE");
        }
        #endregion
        #region internals 1
        /// <summary>Computes e raised to the given power.</summary>
        /// <param name="value">The exponent.</param>
        /// <returns>Evaluation results as a decimal.</returns>
        internal static decimal Exp(decimal value) => Convert.ToDecimal(Math.Exp(Convert.ToDouble(value)));

        /// <summary>Computes the natural logarithm.</summary>
        /// <param name="value">The argument.</param>
        /// <returns>Evaluation results as a decimal.</returns>
        internal static decimal Ln(decimal value) => Convert.ToDecimal(Math.Log(Convert.ToDouble(value)));
        #endregion
        #region log function
        /// <summary>
        /// Evaluates LOG formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funLog(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                // Zero is accepted here, but Math.Log(0) is negative infinity, which double2number
                // rejects. So LOG(0) yields the "cannot be represented" error, not the
                // negative-number one.
                if (((Cell.Number)_arg1).Item >= Decimal.Zero)
                {
                    decimal x = ((Cell.Number)_arg1).Item;
                    // The result goes through double2number, so a NaN or infinite double becomes
                    // an error cell instead of throwing.
                    return double2number(Math.Log(Convert.ToDouble(x)));
                }
            }
            return Cell.NewError("LOG($prodIDSP) Error - Number is negative");
        }
        #endregion
        #region exp function
        /// <summary>
        /// Evaluates EXP formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funExp(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // Large inputs overflow the decimal range after exponentiation. For example,
                // EXP(100) is about 2.7e43, which double2number reports as an error. Very negative
                // inputs underflow toward 0 and are returned as 0.
                return double2number(Math.Exp(Convert.ToDouble(x)));
            }
            return Cell.NewError("Invalid argument for EXP($prodIDSP)");
        }
        #endregion
        #region round function
        /// <summary>
        /// Evaluates ROUND formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funRound(Cell _arg1_0, Cell _arg1_1)
        {
            // ROUND with zero or positive digits is handled first. Shared.ToOptionalInt returns an
            // F# option, and F# represents None as null at runtime, so the type pattern fails when
            // no int is produced. The 0..28 bound matches the scale range that decimal.Round
            // accepts.
            if ((true && _arg1_0.IsNumber && _arg1_1.IsNumber)
                && (Shared.ToOptionalInt(((Cell.Number)_arg1_1).Item) is FSharpOption<int> digits
                && digits.Value >= 0
                && digits.Value <= 28))
            {
                decimal x = ((Cell.Number)_arg1_0).Item;
                int n = digits.Value;
                // Midpoints go to the nearest even digit (banker's rounding). ROUND(2.5, 0) is 2,
                // ROUND(3.5, 0) is 4, and ROUND(1.245, 2) is 1.24.
                return Cell.NewNumber(decimal.Round(x, n, System.MidpointRounding.ToEven));
            }

            // Negative digits round to tens, hundreds and so on. The lower bound of -9 keeps 10 to
            // the power u inside Int32, since 10^10 would not fit the int result of PowInt32.
            if ((true && _arg1_0.IsNumber && _arg1_1.IsNumber)
                && (Shared.ToOptionalInt(((Cell.Number)_arg1_1).Item) is FSharpOption<int> negativeDigits
                && negativeDigits.Value >= -9 && negativeDigits.Value < 0))
            {
                decimal x = ((Cell.Number)_arg1_0).Item;
                int u = -negativeDigits.Value;
                decimal v = Convert.ToDecimal(Microsoft.FSharp.Core.Operators.OperatorIntrinsics.PowInt32(10, u));
                // The value is scaled down by v, rounded to a whole number and scaled back.
                // ROUND(1250, -2) gives v = 100, then 12.5 rounds to even as 12, giving 1200.
                return Cell.NewNumber(decimal.Round(x / v, 0, System.MidpointRounding.ToEven) * v);
            }

            // Reached for non-number arguments, for digits outside -9..28, and for any digits
            // value that ToOptionalInt does not turn into an int.
            return Cell.NewError("ROUND($prodIDSP) Error - Invalid args");
        }

        /// <summary>
        /// Evaluates ROUND formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funRoundXl(Cell _arg1_0, Cell _arg1_1)
        {
            // This is the same digit validation as funRound. The two methods differ only in how
            // midpoints are rounded.
            if ((true && _arg1_0.IsNumber && _arg1_1.IsNumber)
                && (Shared.ToOptionalInt(((Cell.Number)_arg1_1).Item) is FSharpOption<int> digits
                && digits.Value >= 0
                && digits.Value <= 28))
            {
                decimal x = ((Cell.Number)_arg1_0).Item;
                int n = digits.Value;
                // Midpoints round away from zero, so 2.5 becomes 3 and -2.5 becomes -3, where
                // funRound would give 2 and -2.
                return Cell.NewNumber(decimal.Round(x, n, MidpointRounding.AwayFromZero));
            }

            if ((true && _arg1_0.IsNumber && _arg1_1.IsNumber)
                && (Shared.ToOptionalInt(((Cell.Number)_arg1_1).Item) is FSharpOption<int> negativeDigits
                && negativeDigits.Value >= -9 && negativeDigits.Value < 0))
            {
                decimal x = ((Cell.Number)_arg1_0).Item;
                int u = -negativeDigits.Value;
                decimal v = Convert.ToDecimal(Microsoft.FSharp.Core.Operators.OperatorIntrinsics.PowInt32(10, u));
                // ROUNDXL(1250, -2) gives 12.5, which rounds away from zero to 13, so the result
                // is 1300 instead of funRound's 1200.
                return Cell.NewNumber(decimal.Round(x / v, 0, MidpointRounding.AwayFromZero) * v);
            }

            return Cell.NewError("ROUNDXL($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region power of
        /// <summary>
        /// Evaluates POW formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funPow(Cell _arg1_0, Cell _arg1_1)
        {
            if (true && _arg1_0.IsNumber && _arg1_1.IsNumber)
            {
                decimal y = ((Cell.Number)_arg1_1).Item;
                // A non-negative exponent, or any exponent Helper.isIntegral rejects, proceeds. A
                // negative exponent that Helper.isIntegral accepts, such as -2, goes to the error
                // instead.
                if ((y >= Decimal.Zero || !Helper.isIntegral(y)))
                {
                    decimal x = ((Cell.Number)_arg1_0).Item;
                    decimal a = ((Cell.Number)_arg1_1).Item;
                    // Math.Pow returns NaN for a negative base with a fractional exponent, for
                    // example -8 to the power 0.5. Every range comparison in double2number is
                    // false for NaN, so that case becomes an error cell.
                    return double2number(Math.Pow(Convert.ToDouble(x), Convert.ToDouble(a)));
                }
            }
            return Cell.NewError("POW($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region division
        /// <summary>
        /// Evaluates DIV formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funDiv(Cell _arg1_0, Cell _arg1_1)
        {
            // The division only runs when both arguments are numbers and the divisor is non-zero.
            // Zero divisors are reported by the next branch with a more specific message.
            if (true && _arg1_0.IsNumber && _arg1_1.IsNumber
                && ((Cell.Number)_arg1_1).Item != Decimal.Zero)
            {
                decimal y = ((Cell.Number)_arg1_1).Item;
                decimal x = ((Cell.Number)_arg1_0).Item;
                var div = x / y;
                // The quotient is truncated toward zero. 7 / 2 = 3.5 floors to 3, while -7 / 2 =
                // -3.5 takes the ceiling to -3, not -4.
                return div > Decimal.Zero
                     ? Cell.NewNumber(Math.Floor(div))
                     : Cell.NewNumber(Math.Ceiling(div));
            }
            // This branch separates a numeric zero divisor from non-number arguments, which fall
            // through to the generic message.
            if (_arg1_0.IsNumber && _arg1_1.IsNumber
                && ((Cell.Number)_arg1_1).Item == Decimal.Zero)
            {
                return Cell.NewError("Second argument of DIV cannot be zero");
            }
            return Cell.NewError("DIV($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region remainder
        /// <summary>
        /// Evaluates REM formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funRem(Cell _arg1_0, Cell _arg1_1)
        {
            if (true && _arg1_0.IsNumber && _arg1_1.IsNumber
                && ((Cell.Number)_arg1_1).Item != Decimal.Zero)
            {
                decimal y = ((Cell.Number)_arg1_1).Item;
                decimal x = ((Cell.Number)_arg1_0).Item;
                // This uses the same truncated quotient as funDiv, so the remainder keeps the sign
                // of the dividend.
                var div = x / y;
                var q = div > Decimal.Zero ? Math.Floor(div) : Math.Ceiling(div);
                // For example, REM(-7, 2) gives q = -3 and -7 - (-6) = -1. REM(7, -2) gives q = -3
                // and 7 - 6 = 1.
                return Cell.NewNumber(x - (q * y));
            }
            return Cell.NewError("REM($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region pi
        /// <summary>
        /// Evaluates PI formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funPi(Unit _arg1)
        {
            // The unit argument carries no data and is ignored. The shared pi cell from
            // MathConstants is returned as is.
            return NumPi;
        }
        #endregion
        #region sin function
        /// <summary>
        /// Evaluates SIN formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funSin(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // Math.Sin works in radians, and its result always lies in [-1, 1], so the
                // double2number range check passes for every finite input.
                return double2number(Math.Sin(Convert.ToDouble(x)));
            }
            return Cell.NewError("Invalid argument for SIN");
        }
        #endregion
        #region cos function
        /// <summary>
        /// Evaluates COS formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funCos(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // Math.Cos also takes radians, and its result lies in [-1, 1].
                return double2number(Math.Cos(Convert.ToDouble(x)));
            }
            return Cell.NewError("Invalid Argument for COS");
        }
        #endregion
        #region tan function
        /// <summary>
        /// Evaluates TAN formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funTan(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // Inputs close to an odd multiple of pi/2 give very large tangents. These stay
                // finite as doubles, and double2number still applies its range check.
                return double2number(Math.Tan(Convert.ToDouble(x)));
            }
            return Cell.NewError("Invalid Argument for TAN");
        }
        #endregion
        #region asin function
        /// <summary>
        /// Evaluates ASIN formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funAsin(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // The domain check comes before the call because Math.Asin returns NaN outside
                // [-1, 1]. With this check the user sees a specific message instead of the generic
                // representation error.
                if (x >= -1 && x <= 1)
                {
                    return double2number(Math.Asin(Convert.ToDouble(x)));
                }
                return Cell.NewError("Argument must be between -1 and 1");
            }
            return Cell.NewError("Invalid Argument for ASIN");
        }
        #endregion
        #region acos function
        /// <summary>
        /// Evaluates ACOS formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funAcos(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // This is the same [-1, 1] domain guard as ASIN, because Math.Acos would return
                // NaN outside it.
                if (x >= -1 && x <= 1)
                {
                    return double2number(Math.Acos(Convert.ToDouble(x)));
                }
                return Cell.NewError("Argument must be between -1 and 1");
            }
            return Cell.NewError("Invalid Argument for ACOS");
        }
        #endregion
        #region atan function
        /// <summary>
        /// Evaluates ATAN formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funAtan(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // Math.Atan accepts any finite value and returns an angle in radians between -pi/2
                // and pi/2.
                return double2number(Math.Atan(Convert.ToDouble(x)));
            }
            return Cell.NewError("Invalid Argument for ATAN");
        }
        #endregion
        #region atan2 function
        /// <summary>
        /// Evaluates ATAN2 formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funArctan(Cell _arg1_0, Cell _arg1_1)
        {
            if (true && _arg1_0.IsNumber && _arg1_1.IsNumber)
            {
                decimal y = ((Cell.Number)_arg1_1).Item;
                decimal x = ((Cell.Number)_arg1_0).Item;
                // The first formula argument is passed as Math.Atan2's y (vertical) parameter and
                // the second as x. So ATAN2(1, 0) gives pi/2 and ATAN2(0, -1) gives pi.
                return double2number(Math.Atan2(Convert.ToDouble(x), Convert.ToDouble(y)));
            }
            return Cell.NewError("Invalid args for ATAN2");
        }
        #endregion
        #region even function
        /// <summary>
        /// Evaluates ISEVEN formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funIsEven(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                var x = ((Cell.Number)_arg1).Item;
                // Numbers that Helper.isIntegral rejects, such as 2.5, fall through to the error
                // rather than returning false.
                if (Helper.isIntegral(x))
                {
                    decimal n = ((Cell.Number)_arg1).Item;
                    decimal x2 = n / 2;
                    // Halving tests divisibility by two. 6 / 2 = 3 is integral, so the result is
                    // true, while 7 / 2 = 3.5 is not, so the result is false.
                    return Cell.NewBoolean(Helper.isIntegral(x2));
                }
            }
            return Cell.NewError("Invalid argument for ISEVEN");
        }
        #endregion
        #region odd function
        /// <summary>
        /// Evaluates ISODD formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funIsOdd(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                var x = ((Cell.Number)_arg1).Item;
                if (Helper.isIntegral(x))
                {
                    decimal n = ((Cell.Number)_arg1).Item;
                    decimal x2 = n / 2;
                    // This is the negation of the ISEVEN test. 7 / 2 = 3.5 is not integral, so
                    // ISODD(7) is true.
                    return Cell.NewBoolean(!Helper.isIntegral(x2));
                }
            }
            return Cell.NewError("Invalid argument for ISODD");
        }
        #endregion
        #region truncate function
        /// <summary>
        /// Evaluates TRUNCATE formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funTruncate(Cell _arg1)
        {
            if (true && _arg1.IsNumber)
            {
                decimal x = ((Cell.Number)_arg1).Item;
                // Decimal.Truncate drops the fractional part toward zero, so -2.7 becomes -2,
                // unlike FLOOR's -3.
                return Cell.NewNumber(Decimal.Truncate(x));
            }
            return Cell.NewError("Invalid argument for TRUNCATE");
        }
        #endregion
        #region is integer function
        /// <summary>
        /// Evaluates ISINTEGER formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funIsInteger(Cell cell)
        {
            bool x1;
            // ISINTEGER never returns an error. Any non-number cell simply yields false.
            if (cell.IsNumber)
            {
                var x = ((Cell.Number)cell).Item;
                x1 = Helper.isIntegral(x);
            }
            else
            {
                x1 = false;
            }
            // The delegate only wraps the boolean in a cell. The result is the same as calling
            // Cell.NewBoolean directly.
            Func<bool, Cell> f = x => Cell.NewBoolean(x);
            return f(x1);
        }
        #endregion
        #region pmt internals
        /// <summary>Evaluates formula.</summary>
        internal static decimal PmtDecimal(decimal rate, decimal nper, decimal pv, decimal fv, decimal type)
        {
            // With zero interest the payment spreads pv plus fv evenly over the periods. For
            // example, pv = 1200, fv = 0 and nper = 12 gives -100. A zero nper throws
            // DivideByZeroException, which the callers catch.
            if (rate == Decimal.Zero)
            {
                return -(pv + fv) / nper;
            }
            else
            {
                // For a non-zero rate the annuity formula is evaluated in double, so the result
                // has double precision. A non-finite or out-of-range double makes
                // Convert.ToDecimal throw OverflowException.
                var rateValue = Convert.ToDouble(rate);
                double growth;
                var fvValue = Convert.ToDouble(fv);
                var pvValue = Convert.ToDouble(pv);
                var typeValue = Convert.ToDouble(type);
                // growth is (1 + rate) to the power nper. For rate = 0.1 and nper = 2 it is 1.21.
                growth = Math.Pow(1.0 + rateValue, Convert.ToDouble(nper));
                // The payment is rate times (fv + pv * growth), divided by (1 + rate * type) times
                // (1 - growth). With pv = 100, fv = 0 and type = 0 this gives 0.1 * 121 / -0.21,
                // about -57.62. The sign is opposite to pv.
                return Convert.ToDecimal(rateValue * (fvValue + (pvValue * growth)) / ((1.0 + (rateValue * typeValue)) * (1.0 - growth)));
            }
        }
        #endregion
        #region pmt function
        /// <summary>
        /// Evaluates PMT formula.
        /// </summary>
        /// <returns>Evaluation results as a number.</returns>
        public static Cell funPmt(Cell rateCell, Cell nperCell, Cell pvCell, Cell fvCell, Cell typeCell)
        {
            if (true && rateCell.IsNumber && nperCell.IsNumber && pvCell.IsNumber && fvCell.IsNumber && typeCell.IsNumber)
            {
                decimal t = ((Cell.Number)typeCell).Item;
                decimal r = ((Cell.Number)rateCell).Item;
                decimal pv = ((Cell.Number)pvCell).Item;
                decimal nper = ((Cell.Number)nperCell).Item;
                decimal fv = ((Cell.Number)fvCell).Item;
                try
                {
                    // Any non-zero type is normalised to 1, meaning payments at the start of each
                    // period. Only an exact zero means end of period.
                    decimal x = PmtDecimal(r, nper, pv, fv, (t == Decimal.Zero ? Decimal.Zero : Decimal.One));
                    return Cell.NewNumber(x);
                }
                catch (OverflowException)
                {
                    // This catches decimal overflow and the exception raised when converting a
                    // non-finite double from PmtDecimal.
                    return Cell.NewError($"PMT($prodIDSP) Error - result cannot be represented");
                }
                catch (DivideByZeroException)
                {
                    return Cell.NewError($"PMT($prodIDSP) Error - Division by zero");
                }
            }
            return Cell.NewError("PMT($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region internals 2
        /// <summary>Evaluates formula.</summary>
        internal static Cell PvCore(decimal type, decimal rate, decimal pmt, decimal nper, decimal fv, Unit unit)
        {
            try
            {
                decimal result;
                if (rate == Decimal.Zero)
                {
                    // With zero interest, PV is minus the sum of fv and all payments. pmt = -100,
                    // nper = 12 and fv = 0 gives 1200.
                    result = -(fv + nper * pmt);
                }
                else
                {
                    var rateValue = Convert.ToDouble(rate);
                    var fvValue = Convert.ToDouble(fv);
                    var pmtValue = Convert.ToDouble(pmt);
                    // This applies the same normalisation as PMT, so any non-zero type counts as
                    // payment at period start.
                    var typeValue = Convert.ToDouble(type == Decimal.Zero ? Decimal.Zero : Decimal.One);
                    var growth = Math.Pow(1.0 + rateValue, Convert.ToDouble(nper));
                    // Future value and the annuity of payments are discounted by growth in double
                    // precision. A rate of -1 makes growth 0, and the resulting infinite or NaN
                    // double throws OverflowException on conversion.
                    result = Convert.ToDecimal(-(fvValue + pmtValue * (1.0 + (rateValue * typeValue)) * (growth - 1.0) / rateValue) / growth);
                }
                return Cell.NewNumber(result);
            }
            catch (OverflowException)
            {
                return Cell.NewError($"PV($prodIDSP) Error - result cannot be represented");
            }
            catch (DivideByZeroException)
            {
                return Cell.NewError($"PV($prodIDSP) Error - Division by zero");
            }
        }
        #endregion
        #region pv function
        /// <summary>
        /// Evaluates PV formula.
        /// </summary>
        /// <returns>Evaluation results as a number.</returns>
        public static Cell funPv(Cell rateCell, Cell nperCell, Cell pmtCell, Cell fvCell, Cell typeCell)
        {
            if (true && rateCell.IsNumber && nperCell.IsNumber && pmtCell.IsNumber && fvCell.IsNumber && typeCell.IsNumber)
            {
                decimal t = ((Cell.Number)typeCell).Item;
                decimal r = ((Cell.Number)rateCell).Item;
                decimal pmt = ((Cell.Number)pmtCell).Item;
                decimal nper = ((Cell.Number)nperCell).Item;
                decimal fv = ((Cell.Number)fvCell).Item;
                // The argument order differs from the formula: type comes first in PvCore. The
                // null stands for F#'s unit value, which is null at runtime.
                return PvCore(t, r, pmt, nper, fv, null);
            }
            return Cell.NewError("PV($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region internals 3
        /// <summary>Evaluates formula.</summary>
        internal static decimal FvDecimal(decimal rate, decimal nper, decimal pmt, decimal pv, decimal type)
        {
            if (rate == Decimal.Zero)
            {
                // With zero interest, FV is minus pv and all payments. pv = -1000, pmt = -100 and
                // nper = 10 gives 2000.
                return -pv - pmt * nper;
            }
            else
            {
                var rateValue = Convert.ToDouble(rate);
                double growth;
                var pvValue = Convert.ToDouble(pv);
                var pmtValue = Convert.ToDouble(pmt);
                var typeValue = Convert.ToDouble(type);
                growth = Math.Pow(1.0 + rateValue, Convert.ToDouble(nper));
                // The present value is compounded by growth, and the payment annuity is added,
                // scaled by (1 + rate * type) for start-of-period payments. The whole result is
                // negated to follow the cash-flow sign convention.
                return Convert.ToDecimal((-pvValue * growth) - (pmtValue * (1.0 + (rateValue * typeValue)) * ((growth - 1.0) / rateValue)));
            }
        }
        #endregion
        #region fv function
        /// <summary>
        /// Evaluates FV formula.
        /// </summary>
        /// <returns>Evaluation results as a number.</returns>
        public static Cell funFv(Cell rateCell, Cell nperCell, Cell pmtCell, Cell pvCell, Cell typeCell)
        {
            if (true && rateCell.IsNumber && nperCell.IsNumber && pmtCell.IsNumber && pvCell.IsNumber && typeCell.IsNumber)
            {
                decimal t = ((Cell.Number)typeCell).Item;
                decimal r = ((Cell.Number)rateCell).Item;
                decimal pv = ((Cell.Number)pvCell).Item;
                decimal pmt = ((Cell.Number)pmtCell).Item;
                decimal nper = ((Cell.Number)nperCell).Item;
                try
                {
                    decimal x = FvDecimal(r, nper, pmt, pv, (t == Decimal.Zero ? Decimal.Zero : Decimal.One));
                    return Cell.NewNumber(x);
                }
                catch (OverflowException)
                {
                    return Cell.NewError($"FV($prodIDSP) Error - result cannot be represented");
                }
                catch (DivideByZeroException)
                {
                    return Cell.NewError($"FV($prodIDSP) Error - Division by zero");
                }
            }
            return Cell.NewError("FV($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region ipmt function
        /// <summary>
        /// Evaluates IPMT formula.
        /// </summary>
        /// <returns>result.</returns>
        public static decimal funIpmtDecimal(decimal rate, decimal per, decimal nper, decimal pv, decimal fv, decimal t)
        {
            // When payment is at the start and this is the first period, no time has passed for
            // interest to accrue, so the interest part is zero.
            if (per == decimal.One && t == decimal.One)
            {
                return Decimal.Zero;
            }
            // The total periodic payment is needed to roll the balance forward to the start of the
            // requested period.
            decimal ppmt = PmtDecimal(rate, nper, pv, fv, t);
            // FvDecimal over per - 1 periods gives the negated balance outstanding before this
            // period. With rate = 0.1, nper = 2, pv = 100, fv = 0, type 0 and per = 2, the balance
            // is -110 + 57.62 = -52.38.
            decimal ipmt = FvDecimal(rate, per - Decimal.One, ppmt, pv, t);
            if (t == Decimal.Zero)
            {
                // For end-of-period payments, interest is that balance times the rate. The example
                // continues as -52.38 * 0.1, about -5.24. For per = 1 it gives -10.
                return ipmt * rate;
            }
            else
            {
                // For start-of-period payments, the payment is made one period earlier, so the
                // interest is discounted by one period of (1 + rate).
                return (ipmt * rate) / (rate + 1.0M);
            }
        }
        /// <summary>
        /// Evaluates IPMT formula.
        /// </summary>
        /// <returns>Evaluation results as a number.</returns>
        public static Cell funIpmt(Cell rateCell, Cell perCell, Cell nperCell, Cell pvCell, Cell fvCell, Cell typeCell)
        {
            if (true && rateCell.IsNumber && perCell.IsNumber && nperCell.IsNumber && pvCell.IsNumber && fvCell.IsNumber && typeCell.IsNumber)
            {
                decimal t = ((Cell.Number)typeCell).Item;
                decimal r = ((Cell.Number)rateCell).Item;
                decimal pv = ((Cell.Number)pvCell).Item;
                decimal per = ((Cell.Number)perCell).Item;
                decimal nper = ((Cell.Number)nperCell).Item;
                decimal fv = ((Cell.Number)fvCell).Item;
                try
                {
                    // Any non-zero type is normalised to 1 before the period check. funIpmtDecimal
                    // compares t to exactly one and exactly zero, so this normalisation matters.
                    decimal type = (t == Decimal.Zero ? Decimal.Zero : Decimal.One);
                    // per must lie between 1 and nper inclusive. Values outside that range get a
                    // specific error rather than an extrapolated interest figure.
                    if (per >= Decimal.One && per <= nper)
                    {
                        return Cell.NewNumber(funIpmtDecimal(r, per, nper, pv, fv, type));

                    }
                    else
                    {
                        return Cell.NewError($"Per argument for IPMT($prodIDSP) is out of range");
                    }
                }
                catch (OverflowException)
                {
                    return Cell.NewError($"IPMT($prodIDSP) Error - result cannot be represented");
                }
                catch (DivideByZeroException)
                {
                    return Cell.NewError($"IPMT($prodIDSP) Error - Division by zero");
                }
            }
            return Cell.NewError("IPMT($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region ppmt function
        /// <summary>
        /// Evaluates PPMT formula.
        /// </summary>
        /// <returns>Evaluation results as a number.</returns>
        public static Cell funPpmt(Cell rateCell, Cell perCell, Cell nperCell, Cell pvCell, Cell fvCell, Cell typeCell)
        {
            if (true && rateCell.IsNumber && perCell.IsNumber && nperCell.IsNumber && pvCell.IsNumber && fvCell.IsNumber && typeCell.IsNumber)
            {
                decimal t = ((Cell.Number)typeCell).Item;
                decimal r = ((Cell.Number)rateCell).Item;
                decimal pv = ((Cell.Number)pvCell).Item;
                decimal per = ((Cell.Number)perCell).Item;
                decimal nper = ((Cell.Number)nperCell).Item;
                decimal fv = ((Cell.Number)fvCell).Item;
                try
                {
                    // The period range is checked before either helper runs, matching the rule
                    // IPMT applies.
                    if (per >= Decimal.One && per <= nper)
                    {
                        decimal type = (t == Decimal.Zero ? Decimal.Zero : Decimal.One);
                        // The principal part of a payment is the total payment minus its interest
                        // part. With the IPMT example, PPMT for per = 1 is -57.62 - (-10) =
                        // -47.62.
                        decimal pmtTot = PmtDecimal(r, nper, pv, fv, type);
                        decimal ipmtTot = funIpmtDecimal(r, per, nper, pv, fv, type);
                        return Cell.NewNumber((pmtTot - ipmtTot));

                    }
                    else
                    {
                        return Cell.NewError($"Per argument for PPMT($prodIDSP) is out of range");
                    }
                }
                catch (OverflowException)
                {
                    return Cell.NewError($"PPMT($prodIDSP) Error - result cannot be represented");
                }
                catch (DivideByZeroException)
                {
                    return Cell.NewError($"PPMT($prodIDSP) Error - Division by zero");
                }
            }
            return Cell.NewError("PPMT($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region internals 6
        /// <summary>Evaluates formula.</summary>
        internal static Cell RateCore(decimal type, decimal pv, decimal nper, decimal pmt, decimal fv, Unit unit)
        {
            try
            {
                // Any non-zero type counts as payment at period start.
                decimal typeFlag = (type == Decimal.Zero ? Decimal.Zero : Decimal.One);
                decimal tolerance = 1.0E-9M;
                decimal value;
                decimal previousValue;
                decimal currentValue;
                decimal factor = Decimal.Zero;
                // The search starts from a 1% rate. Because 0.01 is above the tolerance, the first
                // evaluation below always takes the exponential branch.
                decimal guess = 1.0E-2M;
                // The residual of the annuity equation is computed here. It is pv * (1+r)^nper +
                // pmt * (1/r + type) * ((1+r)^nper - 1) + fv, which is zero at the sought rate.
                // Near r = 0 a linear form replaces the 1/r term.
                if (Math.Abs(guess) < tolerance)
                {
                    value = pv * (1.0M + (nper * guess)) + pmt * (1.0M + guess * typeFlag) * nper + fv;
                }
                else
                {
                    // The compounding factor (1 + guess)^nper is computed as exp(nper * ln(1 +
                    // guess)) through double. A guess of -1 or below makes Ln produce a non-finite
                    // double, which throws OverflowException on conversion.
                    factor = Exp(nper * Ln(1.0M + guess));
                    value = pv * factor + pmt * (1.0M / guess + typeFlag) * (factor - 1.0M) + fv;
                }
                // The first secant point is the residual at rate 0, where there is no interest. It
                // pairs with previousGuess = 0.
                previousValue = pv + pmt * nper + fv;
                // The second secant point is the residual at the 1% guess. It equals the value
                // already computed above.
                currentValue = pv * factor + pmt * (1.0M / guess + typeFlag) * (factor - 1.0M) + fv;
                decimal previousGuess = 0;
                decimal lastGuess = guess;
                int iteration = 0;
                // The iteration stops when successive residuals differ by at most 1e-9, or after
                // 100 steps. It compares residuals to each other, not the residual to zero.
                while (Math.Abs(previousValue - currentValue) > tolerance && iteration < 100)
                {
                    // This is the secant step through the points (previousGuess, previousValue)
                    // and (lastGuess, currentValue). The loop condition guarantees that the
                    // denominator is non-zero here.
                    guess = (currentValue * previousGuess - previousValue * lastGuess) / (currentValue - previousValue);
                    previousGuess = lastGuess;
                    lastGuess = guess;
                    // Close to zero, the 1/guess term would explode, so the linear approximation
                    // of the residual is used instead.
                    if (Math.Abs(guess) < tolerance)
                    {
                        value = pv * (1.0M + (nper * guess)) + pmt * (1.0M + guess * typeFlag) * nper + fv;
                    }
                    else
                    {
                        factor = Exp(nper * Ln(1.0M + guess));
                        value = pv * factor + pmt * (1.0M / guess + typeFlag) * (factor - 1.0M) + fv;
                    }
                    // The residual history shifts by one so that the next secant step uses the two
                    // latest points.
                    previousValue = currentValue;
                    currentValue = value;
                    iteration++;
                }
                // A non-converged run is reported as an error instead of returning the last guess.
                return (Math.Abs(previousValue - currentValue) > tolerance) ? Cell.NewError($"Calculations for RATE($prodIDSP) function did not converge after 100 iterations") : Cell.NewNumber(guess);
            }
            catch (OverflowException)
            {
                return Cell.NewError($"RATE($prodIDSP) Error - result cannot be represented");
            }
            catch (DivideByZeroException)
            {
                return Cell.NewError($"RATE($prodIDSP) Error - Division by zero");
            }
        }
        /// <summary>
        /// Evaluates RATE formula.
        /// </summary>
        /// <returns>Evaluation results as a number.</returns>
        public static Cell funRate(Cell nperCell, Cell pmtCell, Cell pvCell, Cell fvCell, Cell typeCell)
        {
            // A zero period count is rejected up front, before RateCore runs.
            if (true && nperCell.IsNumber && pmtCell.IsNumber && pvCell.IsNumber && fvCell.IsNumber && typeCell.IsNumber
                && ((Cell.Number)nperCell).Item != Decimal.Zero)
            {
                decimal t = ((Cell.Number)typeCell).Item;
                // The variable r holds the present value here, not a rate. It fills RateCore's pv
                // parameter in the call below.
                decimal r = ((Cell.Number)pvCell).Item;
                decimal pmt = ((Cell.Number)pmtCell).Item;
                decimal nper = ((Cell.Number)nperCell).Item;
                decimal fv = ((Cell.Number)fvCell).Item;
                return RateCore(t, r, nper, pmt, fv, null);
            }
            return Cell.NewError("RATE($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region internals 8
        /// <summary>Evaluates formula.</summary>
        internal static Cell NperCore(decimal type, decimal rate, decimal pv, decimal pmt, decimal fv, Unit unit)
        {
            try
            {
                decimal typeFlag = (type == Decimal.Zero ? Decimal.Zero : Decimal.One);
                // With zero interest the period count is -(pv + fv) / pmt, and a zero pmt throws
                // DivideByZeroException. Otherwise the result is the log of the ratio divided by
                // log(1 + rate). For rate = 0.1, pv = 100, fv = 0, type 0 and pmt of about -57.62,
                // the ratio is 1.21, so the result is 2. A non-positive ratio gives a non-finite
                // log and therefore OverflowException.
                return Cell.NewNumber((rate == Decimal.Zero) ? (-(pv + fv) / pmt) : (Convert.ToDecimal(Math.Log(Convert.ToDouble((pmt * (1.0M + rate * typeFlag) - fv * rate) / (pv * rate + pmt * (1.0M + rate * typeFlag))))) / Convert.ToDecimal(Math.Log(Convert.ToDouble(1.0M + rate)))));
            }
            catch (OverflowException)
            {
                return Cell.NewError($"NPER($prodIDSP) Error - result cannot be represented");
            }
            catch (DivideByZeroException)
            {
                return Cell.NewError($"NPER($prodIDSP) Error - Division by zero");
            }
        }
        /// <summary>
        /// Evaluates NPER formula.
        /// </summary>
        /// <returns>Evaluation results as a number.</returns>
        public static Cell funNper(Cell rateCell, Cell pmtCell, Cell pvCell, Cell fvCell, Cell typeCell)
        {
            if (true && rateCell.IsNumber && pmtCell.IsNumber && pvCell.IsNumber && fvCell.IsNumber && typeCell.IsNumber)
            {
                decimal t = ((Cell.Number)typeCell).Item;
                decimal r = ((Cell.Number)rateCell).Item;
                decimal pv = ((Cell.Number)pvCell).Item;
                decimal pmt = ((Cell.Number)pmtCell).Item;
                decimal fv = ((Cell.Number)fvCell).Item;
                // type is passed first, in the order NperCore declares its parameters.
                return NperCore(t, r, pv, pmt, fv, null);
            }
            return Cell.NewError("NPER($prodIDSP) Error - Invalid args");
        }
        #endregion
        #region mround function
        /// <summary>
        /// Evaluates MROUND formula.
        /// </summary>
        /// <returns>Evaluation results as a cell.</returns>
        public static Cell funMround(Cell numberCell, Cell multipleCell)
        {
            if (numberCell.IsNumber)
            {
                if (multipleCell.IsNumber)
                {
                    decimal x = ((Cell.Number)numberCell).Item;
                    decimal y = ((Cell.Number)multipleCell).Item;
                    // A zero number or a zero multiple returns 0 without any division, so the
                    // zero-multiple case never reaches x / y.
                    if (y == Decimal.Zero || x == Decimal.Zero)
                    {
                        return Cell.NewNumber(Decimal.Zero);
                    }
                    else
                    {
                        // A positive number with a negative multiple, or the reverse, is an error
                        // rather than being rounded.
                        if (Math.Sign(x) == Math.Sign(y))
                        {
                            // Math.Round on a decimal with zero places rounds midpoints to even.
                            // MROUND(25, 10) gives 2.5, which rounds to 2, so the result is 20.
                            // MROUND(35, 10) gives 3.5, which rounds to 4, so the result is 40.
                            return Cell.NewNumber((Math.Round(x / y, 0)) * y);
                        }
                        else
                        {
                            return Cell.NewError("MROUND($prodIDSP) Error - Signs of arguments don't match");
                        }
                    }
                }
                // A numeric first argument with a non-number multiple gets this more specific
                // message.
                return Cell.NewError("MROUND($prodIDSP) Error - Invalid multiple argument");
            }
            // A non-number first argument always takes this path, whatever the multiple is.
            return Cell.NewError("MROUND($prodIDSP) Error - Invalid args");
        }
        #endregion
    }
}
