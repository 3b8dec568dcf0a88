/*
 * Exercises helpers from Rendario.Generics: XML round trips of SerializableDictionary, the output
 * of UnitFormatter, the events of StackHolder, the search of ExceptionHelper.FindException through
 * inner exceptions, and RangeComparer. RangeComparer is checked on doubles and floats in tics,
 * which are representable steps, with an absolute precision, and as a non-generic IComparer over
 * boxed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Rendario.Generics;
using Xunit;

namespace Rendario.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Reads xml back into a dictionary of string keys and int values with XmlSerializer.
        /// </summary>
        private static SerializableDictionary<string, int> ReadDictionary(string xml)
        {
            var serializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));
            return (SerializableDictionary<string, int>)serializer.Deserialize(new StringReader(xml));
        }

        [Fact]
        public void DictionaryRoundTripsThroughXml()
        {
            var dictionary = new SerializableDictionary<string, int> { { "one", 1 }, { "two", 2 } };
            var writer = new StringWriter();
            new XmlSerializer(typeof(SerializableDictionary<string, int>)).Serialize(writer, dictionary);
            Assert.Equal(dictionary, ReadDictionary(writer.ToString()));
        }

        [Fact]
        public void DictionaryReadsEmptyAndRefusesDuplicateKeys()
        {
            // An empty root element yields an empty dictionary.
            Assert.Empty(ReadDictionary("<dictionary />"));
            const string item = "<item><key><string>a</string></key><value><int>1</int></value></item>";
            // XmlSerializer wraps the failure on a repeated key, so the ArgumentException sits in
            // InnerException.
            var duplicate = Record.Exception(() => ReadDictionary("<dictionary>" + item + item + "</dictionary>"));
            Assert.IsType<ArgumentException>(duplicate.InnerException);
        }

        /// <summary>
        /// The expected strings pin down the output for the default, u and U formats, and show that
        /// N2 and an int come out in plain en-US formatting.
        /// </summary>
        [Theory]
        [InlineData("{0}", 1234.5, "1.23e3")]
        [InlineData("{0:u3}", 0.05, "0.0500")]
        [InlineData("{0:U}", 0.001, "1.00E-3")]
        [InlineData("{0}", 0.5, "0.50")]
        [InlineData("{0:N2}", 1234.5, "1,234.50")]
        [InlineData("{0}", 7, "7")]
        public void UnitFormatterFormats(string format, object value, string expected)
        {
            // en-US fixes the decimal point and the thousands separator, so the expected strings
            // hold whatever the machine's culture is.
            var formatter = new UnitFormatter { CultureProvider = CultureInfo.GetCultureInfo("en-US") };
            Assert.Equal(expected, string.Format(formatter, format, value));
        }

        [Fact]
        public void UnitFormatOnAnIntThrows()
        {
            // The U format refuses a boxed int with InvalidCastException, while the default format
            // prints 7.
            Assert.Throws<InvalidCastException>(() => string.Format(new UnitFormatter(), "{0:U}", 7));
        }

        [Fact]
        public void StackHolderRaisesItsEvents()
        {
            var stack = new StackHolder<int>();
            var events = new List<string>();
            stack.ItemPushed += (sender, e) => events.Add("pushed " + e.Data);
            stack.ItemPopped += (sender, e) => events.Add("popped " + e.Data);
            stack.Cleared += (sender, e) => events.Add("cleared");
            stack.StackEmptyViolated += (sender, e) => events.Add("empty");

            stack.Push(1);
            stack.Push(2);
            Assert.Equal(2, stack.Pop());
            stack.Clear();
            // Pop and Peek on the empty stack each raise StackEmptyViolated and throw, which gives
            // the two "empty" entries.
            Assert.Throws<InvalidOperationException>(() => stack.Pop());
            Assert.Throws<InvalidOperationException>(() => stack.Peek());
            Assert.Equal(new[] { "pushed 1", "pushed 2", "popped 2", "cleared", "empty", "empty" }, events);
        }

        [Fact]
        public void FindExceptionSearchesTheInnerChain()
        {
            var inner = new ArgumentException("inner");
            // The chain runs outer, middle, inner. The first match is returned, so Exception
            // matches outer itself and FormatException matches nothing.
            var outer = new InvalidOperationException("outer", new ApplicationException("middle", inner));
            Assert.Same(inner, ExceptionHelper.FindException<ArgumentException>(outer));
            Assert.Same(outer, ExceptionHelper.FindException<Exception>(outer));
            Assert.Null(ExceptionHelper.FindException<FormatException>(outer));
        }

        /// <summary>
        /// 1.0000001 lies far enough above 1.0 for the default comparison to see it as larger,
        /// while -Epsilon and Epsilon compare equal.
        /// </summary>
        [Theory]
        [InlineData(1.0, 1.0, 0)]
        [InlineData(1.0, 1.0000001, -1)]
        [InlineData(1.0000001, 1.0, 1)]
        [InlineData(-double.Epsilon, double.Epsilon, 0)]
        public void RangeComparerComparesDoublesInTics(double value, double compareTo, int expected)
        {
            Assert.Equal(expected, RangeComparer.Compare(value, compareTo));
        }

        [Fact]
        public void RangeComparerCountsTics()
        {
            long doubleTics;
            // Adding 5 to the bit pattern of 1.0 gives the double 5 steps above it; with a
            // tolerance of 5 they compare equal and 5 tics are reported.
            Assert.Equal(0, RangeComparer.Compare(1.0, BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(1.0) + 5), 5, out doubleTics));
            Assert.Equal(5, doubleTics);
            // 9214364837600034816 is twice the bit pattern of 1.0, one count for each side of zero
            // between -1.0 and 1.0.
            Assert.Equal(-1, RangeComparer.Compare(-1.0, 1.0, 5, out doubleTics));
            Assert.Equal(9214364837600034816, doubleTics);

            int singleTics;
            float nextFloat = BitConverter.Int32BitsToSingle(BitConverter.SingleToInt32Bits(1f) + 5);
            Assert.Equal(0, RangeComparer.Compare(1f, nextFloat, 5, out singleTics));
            Assert.Equal(5, singleTics);
            // Five steps apart exceed a tolerance of 4, so the larger first value gives 1.
            Assert.Equal(1, RangeComparer.Compare(nextFloat, 1f, 4));
            // Negative and positive zero compare equal even with zero tolerance.
            Assert.Equal(0, RangeComparer.Compare(-0f, 0f, 0));
            Assert.Equal(-1, RangeComparer.Compare(1f, 1.001f));
            Assert.Equal(1, RangeComparer.Compare(2f, -2f, 5));
            Assert.Equal(1, RangeComparer.Compare(2.0, -2.0, 5));
        }

        [Fact]
        public void RangeComparerWithAbsolutePrecision()
        {
            var comparer = new RangeComparer();
            // With an absolute precision of 0.01, a difference of 0.005 counts as equal and 0.02
            // does not.
            Assert.Equal(0, comparer.Compare(1.005, 1.0, 0.01));
            Assert.Equal(1, comparer.Compare(1.02, 1.0, 0.01));
            Assert.Equal(-1, comparer.Compare(1.0, 1.02, 0.01));
        }

        [Fact]
        public void RangeComparerSortsBoxedValues()
        {
            // Sorting places null before every number.
            var values = new ArrayList { 3.0, null, 1.0, 2.0 };
            values.Sort(new RangeComparer());
            Assert.Equal(new object[] { null, 1.0, 2.0, 3.0 }, values.ToArray());

            IComparer comparer = new RangeComparer();
            Assert.Equal(0, comparer.Compare(null, null));
            Assert.Equal(1, comparer.Compare(1f, null));
            Assert.Equal(-1, comparer.Compare(1f, 2f));
            // Mixing float with double, comparing two ints, or comparing null with a string throws
            // ArgumentException; null against null gives 0 and a number ranks above null.
            Assert.Throws<ArgumentException>(() => comparer.Compare(1f, 1.0));
            Assert.Throws<ArgumentException>(() => comparer.Compare(1, 1));
            Assert.Throws<ArgumentException>(() => comparer.Compare(null, "a"));
            Assert.Throws<ArgumentException>(() => comparer.Compare("a", null));
        }
    }
}
