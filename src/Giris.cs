/*
 * Starts the program by passing a new GalvaTroSektoru and the command-line arguments to
 * Baslat.Calistir, whose result becomes the process exit code.
 */
using System;
using CY.Arayuz;
using CY.Veri;

namespace GalvaTro
{
    public static class Giris
    {
        [STAThread]
        public static int Main(string[] args)
        {
            return Baslat.Calistir(new GalvaTroSektoru(), args);
        }
    }
}
