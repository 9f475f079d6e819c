/*
 * Drives one ExchangeDirect session end to end: it authenticates, saves a new contact, reopens it
 * by the returned id to read fields back, saves and exports a draft mail, then lists the folders.
 * Failure shows as a false result or the string "!!ERROR!!", and each time the text from
 * GetLastError is printed and the program exits with 1, while reaching the end returns 0. The
 * program relies on call order: SetField fills the record begun by NewRecord, and GetField reads
 * the record last opened.
 */
using System;
using LandaLio;

//The library's example: what a calling program does, against the stand-in Exchange in stubs/
class Program
{
    static int Main()
    {
        ExchangeDirect exchange = new ExchangeDirect();

        bool connected = exchange.Authenticate("jane", "secret", "jane.doe@example.com", "EXAMPLE");
        Console.WriteLine("Authenticate: " + connected);
        if (!connected)
        {
            Console.WriteLine(exchange.GetLastError());
            return 1;
        }

        exchange.NewRecord("Contact");
        exchange.SetField("First Name", "John");
        exchange.SetField("Last Name", "Smith");
        exchange.SetField("Email", "john.smith@example.com");
        // With an empty argument the call returns the new record's id, which OpenRecord takes
        // below.
        string id = exchange.SaveRecord("");
        Console.WriteLine("SaveRecord: " + id);
        if (id == "!!ERROR!!")
        {
            Console.WriteLine(exchange.GetLastError());
            return 1;
        }

        string type = exchange.OpenRecord(id);
        if (type == "!!ERROR!!")
        {
            Console.WriteLine(exchange.GetLastError());
            return 1;
        }
        Console.WriteLine("First Name: " + exchange.GetField("First Name"));
        Console.WriteLine("Email: " + exchange.GetField("Email"));

        //A draft mail, exported as .eml: the Windows path names a file of that name in the working directory
        exchange.NewRecord("Mail");
        exchange.SetField("To", "john.smith@example.com");
        exchange.SetField("Subject", "Welcome");
        exchange.SetField("Body", "Hello John");
        // Opening the saved draft makes it the record that SaveRecordAsMsg exports and that
        // GetField reads afterwards.
        exchange.OpenRecord(exchange.SaveRecord("DontSend"));
        if (!exchange.SaveRecordAsMsg(@"C:\example.eml"))
        {
            Console.WriteLine(exchange.GetLastError());
            return 1;
        }
        Console.WriteLine("Saved the draft as C:\\example.eml, subject: " + exchange.GetField("Subject"));

        // GetFirstFolder restarts the walk and GetNextFolder advances it until "End" comes back;
        // GetFolderType describes the folder just returned.
        for (string folder = exchange.GetFirstFolder(); folder != "End"; folder = exchange.GetNextFolder())
        {
            if (folder == "!!ERROR!!")
            {
                Console.WriteLine(exchange.GetLastError());
                return 1;
            }
            Console.WriteLine("Folder: " + folder + " (" + exchange.GetFolderType() + ")");
        }
        return 0;
    }
}
