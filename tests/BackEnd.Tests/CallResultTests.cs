/*
 * Checks how a call result is built, first from exceptions and a DataContractSerializer round
 * trip, then from the result object that the interpreter's Evaluate_A5W returns, where
 * WelsaRex.CallResult and DrasaFen.CallResult must read the same object alike.
 */
using System;
using A5DotNetReentry;
using Xunit;

namespace BackEnd.Tests
{
    public class CallResultTests
    {
        [Fact]
        public void ExceptionBecomesUnexpectedResultWithItsChain()
        {
            var Result = new WelsaRex.CallResult(new Exception("outer", new Exception("inner")));
            Assert.Equal(4100, Result.Code);
            Assert.True(Result.Error);
            Assert.Contains("outer", Result.NativeText);
            Assert.Contains("inner", Result.NativeText);
            var Named = new WelsaRex.CallResult("Loading failed", new Exception("cause"));
            Assert.Equal(4100, Named.Code);
            Assert.StartsWith("Loading failed", Named.Text);
            Assert.Contains("cause", Named.NativeText);

            // Only Text is compared after the round trip, so this shows just that Text survives
            // serialization.
            var Stream = new System.IO.MemoryStream();
            var Serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(WelsaRex.CallResult));
            Serializer.WriteObject(Stream, new WelsaRex.CallResult(7, "bad", 5, "native"));
            Stream.Position = 0;
            Assert.Equal(new WelsaRex.CallResult(7, "bad", 5, "native").Text, ((WelsaRex.CallResult)Serializer.ReadObject(Stream)).Text);
        }

        [Fact]
        public void ResultObjectOfTheInterpreterBecomesCallResult()
        {
            using (var Session = new XBasicSession(-1, true))
            using (var Frame = Session.CreateInstance("P"))
            {
                var Result = (XBasicObject)Session.Invoke("Evaluate_A5W", "x = 1\nnot a line", "a.a5i", Frame, -1);
                var Plain = WelsaRex.CallResult.CreateFromXBasicCallResult(Result);
                var Drasa = DrasaFen.CallResult.CreateFromXBasicCallResult(Result);
                Assert.True(Plain.Error);
                Assert.Equal(Plain.Code, Drasa.Code);
                Assert.Contains("line 2", Drasa.Text);
            }
        }
    }
}
