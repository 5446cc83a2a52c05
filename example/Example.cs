// Plays the COM client's part: creates KAcRPeCaBD.KAcRPeCa, connects, logs in and makes a few calls.
// Usage: Example.exe HOST PORT USER PASSWORD PROVIDER COMMANDTEXT
using System;
using System.Text;
using KAcRPeCaBD;

static class Example
{
    /// <summary>
    /// Turns a value into text recursively: object arrays become "[a, b]", byte arrays such as the
    /// AS_GetRecords packet are read as UTF-8, and anything else goes through Convert.ToString.
    /// </summary>
    static string Text(object value)
    {
        object[] items = value as object[];
        if (items != null) return "[" + string.Join(", ", Array.ConvertAll(items, Text)) + "]";
        byte[] bytes = value as byte[];
        return bytes != null ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value);
    }

    static void Main(string[] args)
    {
        KAcRPeCa client = new KAcRPeCa();
        client.Set_Appserver(args[0], args[1]);
        // data starts as DBNull and is passed by ref as the Params of AS_GetRecords.
        object login, data = DBNull.Value, owner = null, rows;
        string error;
        int result = client.ProgramLogin(new object[] { args[2], args[3] }, out login, out error);
        Console.WriteLine("ProgramLogin: " + result + " " + Text(login) + " " + error);
        Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
        int count;
        // args[4] is the provider name and args[5] the command text, which EjecutarSQL sends again
        // below.
        object packet = client.AS_GetRecords(args[4], -1, out count, 0, args[5], ref data, ref owner);
        Console.WriteLine("AS_GetRecords: " + count + " " + Text(packet));
        result = client.EjecutarSQL(new object[] { args[5] }, out rows, out error);
        Console.WriteLine("EjecutarSQL: " + result + " " + Text(rows) + " " + error);
        // Closes the client once all calls are done.
        client.Dispose();
    }
}
