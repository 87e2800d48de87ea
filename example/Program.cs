using System;
using cspClickCryptCSharp;

// Usage: Example.exe <password> <text>
// Prints the encrypted text, then the text that decrypting it gives back.
class Program
{
    static void Main(string[] args)
    {
        // Needs at least two arguments; with fewer, indexing args throws before anything prints.
        string encrypted = new clsCryption().encryptFromElmetroEncryption(args[0], args[1], "");
        Console.WriteLine(encrypted);
        Console.WriteLine(new clsCryption().decryptFromElmetroEncryption(args[0], encrypted, ""));
    }
}
