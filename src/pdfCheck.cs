using System;

namespace pdfCheckApplication
{
    /// <summary>
    /// Base of a checking program: Run() is its interactive entry point, and PromptFileChoice asks
    /// the user for the file to check.
    /// </summary>
    abstract class pdfCheck
    {
        public abstract void Run();

        /// <summary>
        /// Writes the description to the console and returns the path that the user types.
        /// </summary>
        protected string PromptFileChoice(string description)
        {
            Console.WriteLine(description);
            return Console.ReadLine();
        }
    }
}
