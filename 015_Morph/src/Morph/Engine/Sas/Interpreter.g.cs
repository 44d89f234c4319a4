using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
namespace Morph.Engine.Sas
{
  internal static partial class Core
  {
    internal partial class Value : global::System.IEquatable<global::Morph.Engine.Sas.Core.Value>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Morph.Engine.Sas.Core.Value>, global::System.IComparable, global::System.Collections.IStructuralComparable
      {
      internal sealed partial class DateAndTime : global::Morph.Engine.Sas.Core.Value
        {
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        internal global::System.DateTime Item
          {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
            {
            return this.item;
            }
          }
        }

      [global::System.Serializable]
      [global::System.Runtime.CompilerServices.SpecialName]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.Sas.Core.Value.bth))]
      internal sealed class Number : global::Morph.Engine.Sas.Core.Value
        {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly double item;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal Number(double value) : base(0)
          {
          this.item = value;
          }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        internal double Item
          {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
            {
            return this.item;
            }
          }
        }

      [global::System.Serializable]
      [global::System.Runtime.CompilerServices.SpecialName]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.Sas.Core.Value.bti))]
      internal sealed class Time : global::Morph.Engine.Sas.Core.Value
        {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::System.DateTime item;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal Time(global::System.DateTime value) : base(3)
          {
          this.item = value;
          }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal global::System.DateTime Item
          {
          [global::System.Diagnostics.DebuggerNonUserCode]
          get
            {
            return this.item;
            }
          }
        }
      }

    [global::System.Serializable]
    internal sealed class RleUncompress : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, byte[]>
      {
      public global::Morph.Engine.Sas.Core.MetaData meta;
      public int offset;
      public int len;
      public byte[] data;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal RleUncompress(global::Morph.Engine.Sas.Core.MetaData meta, int offset, int len, byte[] data)
        {
        this.meta = meta;
        this.offset = offset;
        this.len = len;
        this.data = data;
        }

      public override byte[] Invoke(global::Microsoft.FSharp.Core.Unit unused)
        {
        int resultOffset = 0;
        int dataOffset = 0;
        byte[] result = global::Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<byte>(this.meta.eqp);
        for (int position = 0; position <= this.len - 1; position++)
          {
          if (position != dataOffset)
            {
            continue;
            }
          byte command = (byte)(this.data[this.offset + dataOffset] & 240);
          int low = this.data[this.offset + dataOffset] & 15;
          int next = command < 128 ? this.data[this.offset + dataOffset + 1] & 255 : 0;
          try
            {
            switch (command)
              {
              case 0:
                {
                if (dataOffset != this.len - 1)
                  {
                  int count = next + 64 + low * 256;
                  global::System.Array.Copy(this.data, this.offset + dataOffset + 2, result, resultOffset, count);
                  dataOffset += count + 1;
                  resultOffset += count;
                  }
                break;
                }
              case 64:
                {
                int last = next + low * 16 + 17;
                for (int k = 0; k <= last; k++)
                  {
                  result[resultOffset] = this.data[this.offset + dataOffset + 2];
                  resultOffset++;
                  }
                dataOffset += 2;
                break;
                }
              case 96:
                {
                int last = low * 256 + next + 16;
                for (int k = 0; k <= last; k++)
                  {
                  result[resultOffset] = 32;
                  resultOffset++;
                  }
                dataOffset += 1;
                break;
                }
              case 112:
                {
                int last = low * 256 + next + 16;
                for (int k = 0; k <= last; k++)
                  {
                  result[resultOffset] = 0;
                  resultOffset++;
                  }
                dataOffset += 1;
                break;
                }
              case 128:
                {
                int count = global::System.Math.Min(low + 1, this.len - dataOffset - 1);
                global::System.Array.Copy(this.data, this.offset + dataOffset + 1, result, resultOffset, count);
                dataOffset += count;
                resultOffset += count;
                break;
                }
              case 144:
                {
                int count = global::System.Math.Min(low + 17, this.len - dataOffset - 1);
                global::System.Array.Copy(this.data, this.offset + dataOffset + 1, result, resultOffset, count);
                dataOffset += count;
                resultOffset += count;
                break;
                }
              case 160:
                {
                int count = global::System.Math.Min(low + 33, this.len - dataOffset - 1);
                global::System.Array.Copy(this.data, this.offset + dataOffset + 1, result, resultOffset, count);
                dataOffset += count;
                resultOffset += count;
                break;
                }
              case 176:
                {
                int count = global::System.Math.Min(low + 49, this.len - dataOffset - 1);
                global::System.Array.Copy(this.data, this.offset + dataOffset + 1, result, resultOffset, count);
                dataOffset += count;
                resultOffset += count;
                break;
                }
              case 192:
                {
                int last = low + 2;
                for (int k = 0; k <= last; k++)
                  {
                  result[resultOffset] = this.data[this.offset + dataOffset + 1];
                  resultOffset++;
                  }
                dataOffset += 1;
                break;
                }
              case 208:
                {
                int last = low + 1;
                for (int k = 0; k <= last; k++)
                  {
                  result[resultOffset] = 64;
                  resultOffset++;
                  }
                break;
                }
              case 224:
                {
                int last = low + 1;
                for (int k = 0; k <= last; k++)
                  {
                  result[resultOffset] = 32;
                  resultOffset++;
                  }
                break;
                }
              case 240:
                {
                int last = low + 1;
                for (int k = 0; k <= last; k++)
                  {
                  result[resultOffset] = 0;
                  resultOffset++;
                  }
                break;
                }
              default:
                {
                global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToStringThenFail<global::Microsoft.FSharp.Core.FSharpFunc<byte, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<byte, global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit, string, global::Microsoft.FSharp.Core.Unit, byte>("uncompressDec chr code=0x%x")).Invoke(command);
                break;
                }
              }
            dataOffset += 1;
            }
          catch (global::System.Exception)
            {
            global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> fail = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToStringThenFail<global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>, global::Microsoft.FSharp.Core.Unit>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>, global::Microsoft.FSharp.Core.Unit, string, global::Microsoft.FSharp.Core.Unit, global::System.Tuple<int, int>>("uncompressDec todo dataStreamOffset=%d, resultStreamOffset=%d"));
            global::Microsoft.FSharp.Core.FSharpFunc<int, int>.InvokeFast<global::Microsoft.FSharp.Core.Unit>(new global::Morph.Engine.Sas.Core.OffsetFailure(fail), dataOffset, resultOffset);
            }
          }
        return result;
        }
      }

    [global::System.Serializable]
    internal sealed class OffsetFailure : global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> format;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal OffsetFailure(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> format)
        {
        this.format = format;
        }

      public override global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> Invoke(int argument)
        {
        global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> remainder = this.format.Invoke(argument);
        return new global::Morph.Engine.Sas.Core.OffsetFailureTail(remainder);
        }
      }

    [global::System.Serializable]
    internal sealed class OffsetFailureTail : global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> remainder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal OffsetFailureTail(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> remainder)
        {
        this.remainder = remainder;
        }

      public override global::Microsoft.FSharp.Core.Unit Invoke(int argument)
        {
        return this.remainder.Invoke(argument);
        }
      }

    [global::System.Serializable]
    internal sealed class ValuePairFormat : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ValuePairFormat(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format)
        {
        this.format = format;
        }

      public override global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder = this.format.Invoke(argument);
        return new global::Morph.Engine.Sas.Core.ValuePairFormatTail(remainder);
        }
      }

    [global::System.Serializable]
    internal sealed class ValuePairFormatTail : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ValuePairFormatTail(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder)
        {
        this.remainder = remainder;
        }

      public override string Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        return this.remainder.Invoke(argument);
        }
      }

    [global::System.Serializable]
    internal sealed class ArgumentValueFormat<T> : global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ArgumentValueFormat(global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format)
        {
        this.format = format;
        }

      public override global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> Invoke(T argument)
        {
        global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder = this.format.Invoke(argument);
        return new global::Morph.Engine.Sas.Core.ArgumentValueFormatTail(remainder);
        }
      }

    [global::System.Serializable]
    internal sealed class ArgumentValueFormatTail : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ArgumentValueFormatTail(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder)
        {
        this.remainder = remainder;
        }

      public override string Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        return this.remainder.Invoke(argument);
        }
      }

    [global::System.Serializable]
    internal sealed class NumericValueFormat<T> : global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<T, double> toDouble;
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal NumericValueFormat(global::Microsoft.FSharp.Core.FSharpFunc<T, double> toDouble, global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format)
        {
        this.toDouble = toDouble;
        this.format = format;
        }

      public override global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> Invoke(T argument)
        {
        global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder = this.format.Invoke(argument);
        return new global::Morph.Engine.Sas.Core.NumericValueFormatTail(remainder);
        }
      }

    [global::System.Serializable]
    internal sealed class NumericValueFormatTail : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal NumericValueFormatTail(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder)
        {
        this.remainder = remainder;
        }

      public override string Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        return this.remainder.Invoke(argument);
        }
      }

    [global::System.Serializable]
    internal sealed class SecondArgumentValueFormat<T> : global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SecondArgumentValueFormat(global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format)
        {
        this.format = format;
        }

      public override global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> Invoke(T argument)
        {
        global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder = this.format.Invoke(argument);
        return new global::Morph.Engine.Sas.Core.SecondArgumentValueFormatTail(remainder);
        }
      }

    [global::System.Serializable]
    internal sealed class SecondArgumentValueFormatTail : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SecondArgumentValueFormatTail(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder)
        {
        this.remainder = remainder;
        }

      public override string Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        return this.remainder.Invoke(argument);
        }
      }

    [global::System.Serializable]
    internal sealed class SecondNumericValueFormat<T> : global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<T, double> toDouble;
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SecondNumericValueFormat(global::Microsoft.FSharp.Core.FSharpFunc<T, double> toDouble, global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format)
        {
        this.toDouble = toDouble;
        this.format = format;
        }

      public override global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> Invoke(T argument)
        {
        global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder = this.format.Invoke(argument);
        return new global::Morph.Engine.Sas.Core.SecondNumericValueFormatTail(remainder);
        }
      }

    [global::System.Serializable]
    internal sealed class SecondNumericValueFormatTail : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SecondNumericValueFormatTail(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder)
        {
        this.remainder = remainder;
        }

      public override string Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        return this.remainder.Invoke(argument);
        }
      }

    [global::System.Serializable]
    internal sealed class SecondValuePairFormat : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SecondValuePairFormat(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format)
        {
        this.format = format;
        }

      public override global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder = this.format.Invoke(argument);
        return new global::Morph.Engine.Sas.Core.SecondValuePairFormatTail(remainder);
        }
      }

    [global::System.Serializable]
    internal sealed class SecondValuePairFormatTail : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SecondValuePairFormatTail(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder)
        {
        this.remainder = remainder;
        }

      public override string Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        return this.remainder.Invoke(argument);
        }
      }

    [global::System.Serializable]
    internal sealed class ThirdArgumentValueFormat<T> : global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ThirdArgumentValueFormat(global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format)
        {
        this.format = format;
        }

      public override global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> Invoke(T argument)
        {
        global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder = this.format.Invoke(argument);
        return new global::Morph.Engine.Sas.Core.ThirdArgumentValueFormatTail(remainder);
        }
      }

    [global::System.Serializable]
    internal sealed class ThirdArgumentValueFormatTail : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ThirdArgumentValueFormatTail(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder)
        {
        this.remainder = remainder;
        }

      public override string Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        return this.remainder.Invoke(argument);
        }
      }

    [global::System.Serializable]
    internal sealed class ThirdNumericValueFormat<T> : global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<T, double> toDouble;
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ThirdNumericValueFormat(global::Microsoft.FSharp.Core.FSharpFunc<T, double> toDouble, global::Microsoft.FSharp.Core.FSharpFunc<T, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>> format)
        {
        this.toDouble = toDouble;
        this.format = format;
        }

      public override global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> Invoke(T argument)
        {
        global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder = this.format.Invoke(argument);
        return new global::Morph.Engine.Sas.Core.ThirdNumericValueFormatTail(remainder);
        }
      }

    [global::System.Serializable]
    internal sealed class ThirdNumericValueFormatTail : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string>
      {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder;
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ThirdNumericValueFormatTail(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Sas.Core.Value, string> remainder)
        {
        this.remainder = remainder;
        }

      public override string Invoke(global::Morph.Engine.Sas.Core.Value argument)
        {
        return this.remainder.Invoke(argument);
        }
      }
  }
}
