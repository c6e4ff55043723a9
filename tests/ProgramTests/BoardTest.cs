using System;
using System.IO;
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

        public void Dispose()
        {
            Console.SetOut(mStandardOut);
        }
    }
}
