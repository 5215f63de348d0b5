// The host's part and no more: loads a request file, hands the plug-in the partner-level settings
// found beside it (<request>.partners.xml), calls ProcessRequest and prints the response.
using System.Xml;
using Obdalia.Int.Platform.BSPDynamicsGP;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <request.xml>");
    return 2;
}

var plugin = new DynamicsGP();
string partnersFile = Path.ChangeExtension(args[0], ".partners.xml");
if (File.Exists(partnersFile))
{
    var partners = new XmlDocument();
    partners.Load(partnersFile);
    foreach (XmlElement partner in partners.DocumentElement.GetElementsByTagName("Partner"))
    {
        plugin.SetTransactionConfiguration(partner.GetAttribute("AcctId"), partner.GetAttribute("Document"), partner["Settings"].OuterXml);
    }
}

var request = new XmlDocument();
request.Load(args[0]);
XmlDocument response = plugin.ProcessRequest(request);

using (var writer = XmlWriter.Create(Console.Out, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
{
    response.WriteTo(writer);
}
Console.WriteLine();
return 0;
