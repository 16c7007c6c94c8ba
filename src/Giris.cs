/*
 * Hands a new AkuaDefterSektoru and the command-line arguments to Baslat.Calistir, returning its
 * result as the process exit code.
 */
using System;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace AkuaDefter
{
    /// <summary>
    /// AkuaDefter uygulamasının giriş noktası.
    /// </summary>
    public static class Giris
    {
        /// <summary>
        /// Runs the main thread as a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
            => Baslat.Calistir(new AkuaDefterSektoru(), args);
    }
}
