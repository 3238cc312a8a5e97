/*
 * Gives each caller a new folder under the system temp path, named by a fresh GUID.
 */
using System;
using System.IO;

namespace BackEnd.Tests
{
    internal static class TestFolder
    {
        public static string Create()
        {
            string dir = Path.Combine(Path.GetTempPath(), "backend-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
