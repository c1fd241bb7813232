/*
 * Works by recursive descent with one method per precedence level. ParseSum calls ParseProduct,
 * which calls ParseUnary, which calls ParseOperand, and parentheses and function arguments lead
 * back to ParseSum. All methods share a cursor over the space-stripped text, held in fields that
 * Parse resets, so one instance handles one Parse call at a time. An error is raised as a
 * FormatException that gives a 1-based position in that stripped text.
 */
using System;
using System.Globalization;

namespace Calvero.Model923.Diagnostics.Utilities
{
    /// <summary>
    /// Evaluates an ADC equation once its "ADC" has been replaced by a number: decimal numbers,
    /// + - * / ^ (the power binds tightest and to the right), unary minus, parentheses and the
    /// functions sqrt, log (base 10), ln, sin, cos and tan.
    /// </summary>
    public class MathParser
    {
        private string _expression;
        private int _position;
        private bool _isRadians;

        /// <summary>
        /// Returns the value of the expression; angles are in radians when <paramref name="isRadians"/>,
        /// else in degrees.
        /// </summary>
        /// <exception cref="FormatException">If the expression is malformed.</exception>
        public double Parse(string expression, bool isRadians)
        {
            // Only the space character is removed; error positions count the text after this
            // removal.
            this._expression = expression.Replace(" ", "");
            this._position = 0;
            this._isRadians = isRadians;

            double value = ParseSum();

            // Leftover text is an error: in "2)" ParseSum stops at the ')' and the message names
            // position 2.
            if (this._position < this._expression.Length)
            {
                throw Error("Unexpected '" + this._expression[this._position] + "'");
            }

            return value;
        }

        /// <summary>
        /// Loops rather than recursing on the right, so + and - group from the left: 8-3-2 gives
        /// (8-3)-2 = 3.
        /// </summary>
        private double ParseSum()
        {
            double value = ParseProduct();

            while (true)
            {
                if (Take('+'))
                {
                    value += ParseProduct();
                }
                else if (Take('-'))
                {
                    value -= ParseProduct();
                }
                else
                {
                    return value;
                }
            }
        }

        private double ParseProduct()
        {
            double value = ParseUnary();

            while (true)
            {
                if (Take('*'))
                {
                    value *= ParseUnary();
                }
                else if (Take('/'))
                {
                    // Division is on doubles, so dividing by zero gives an infinity or NaN, not an
                    // exception.
                    value /= ParseUnary();
                }
                else
                {
                    return value;
                }
            }
        }

        private double ParseUnary()
        {
            // Minus takes the whole power after it: -2^2 is -(2^2) = -4.
            if (Take('-'))
            {
                return -ParseUnary();
            }

            double value = ParseOperand();

            // The exponent is parsed by ParseUnary, so ^ groups from the right and the exponent
            // may carry a sign: 2^3^2 = 2^9 = 512 and 2^-1 = 0.5.
            return Take('^') ? Math.Pow(value, ParseUnary()) : value;
        }

        private double ParseOperand()
        {
            if (Take('('))
            {
                double value = ParseSum();
                Expect(')');
                return value;
            }

            int start = this._position;

            // Any run of letters is taken as a function name and must be followed by '(': an
            // unreplaced "ADC*2" fails with "'(' expected at position 4".
            while (this._position < this._expression.Length && char.IsLetter(this._expression[this._position]))
            {
                this._position++;
            }

            if (this._position > start)
            {
                string function = this._expression.Substring(start, this._position - start).ToLowerInvariant();
                Expect('(');
                double argument = ParseSum();
                Expect(')');
                return Apply(function, argument);
            }

            return ParseNumber();
        }

        private double Apply(string function, double argument)
        {
            // Only sin, cos and tan use the converted angle: in degrees, cos(180) is taken as the
            // cosine of π, giving -1.
            double angle = this._isRadians ? argument : argument * Math.PI / 180;

            switch (function)
            {
                // Arguments outside a function's domain follow Math rather than raising an error:
                // sqrt(-1) is NaN and log(0) is negative infinity.
                case "sqrt": return Math.Sqrt(argument);
                case "log": return Math.Log10(argument);
                case "ln": return Math.Log(argument);
                case "sin": return Math.Sin(angle);
                case "cos": return Math.Cos(angle);
                case "tan": return Math.Tan(angle);
                default: throw Error("Unknown function '" + function + "'");
            }
        }

        private double ParseNumber()
        {
            int start = this._position;

            while (this._position < this._expression.Length &&
                   (char.IsDigit(this._expression[this._position]) || this._expression[this._position] == '.'))
            {
                this._position++;
            }

            // an exponent, as a number written by double.ToString() may have: 1E-05
            if (this._position > start && this._position < this._expression.Length &&
                char.ToUpperInvariant(this._expression[this._position]) == 'E')
            {
                this._position++;
                if (this._position < this._expression.Length && "+-".IndexOf(this._expression[this._position]) >= 0)
                {
                    this._position++;
                }

                while (this._position < this._expression.Length && char.IsDigit(this._expression[this._position]))
                {
                    this._position++;
                }
            }

            double value;
            // The invariant culture makes '.' the decimal point on every machine. An empty run, as
            // in "2*", fails here with "Unexpected end of expression at position 3".
            if (!double.TryParse(this._expression.Substring(start, this._position - start), NumberStyles.Float,
                                 CultureInfo.InvariantCulture, out value))
            {
                throw Error(this._position < this._expression.Length
                    ? "Unexpected '" + this._expression[this._position] + "'"
                    : "Unexpected end of expression");
            }

            return value;
        }

        private bool Take(char c)
        {
            if (this._position < this._expression.Length && this._expression[this._position] == c)
            {
                this._position++;
                return true;
            }

            return false;
        }

        private void Expect(char c)
        {
            if (!Take(c))
            {
                throw Error("'" + c + "' expected");
            }
        }

        private FormatException Error(string message)
        {
            // Adds one to turn the 0-based cursor into the position shown.
            return new FormatException(message + " at position " + (this._position + 1));
        }
    }
}
