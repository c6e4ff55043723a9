using System;
using System.IO;
using System.Reflection;
using CypressLibrary;
using Xunit;

// The stand-in's board is one per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProgramTests
{
    /// <summary>
    /// Each test starts on a fresh board, with standard output captured in Output.
    /// </summary>
    public abstract class BoardTest : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        private readonly TextWriter mStandardOut = Console.Out;

        protected BoardTest()
        {
            Board.Reset();
            Console.SetOut(Output);
        }

        /// <summary>
        /// Runs the program that holds type until its standard input, given here, ends.
        /// </summary>
        protected static void RunProgram(Type type, string input)
        {
            Console.SetIn(new StringReader(input));
            MethodInfo main = type.Assembly.EntryPoint;
            main.Invoke(null, new object[] { new string[0] });
        }

        public void Dispose()
        {
            Console.SetOut(mStandardOut);
        }
    }
}
