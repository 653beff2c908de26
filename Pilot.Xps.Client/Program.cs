using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Pilot.Xps.Connection.Client;
using Pilot.Xps.Entities;

namespace Pilot.Xps.Client
{
    class Program
    {
        private static void Main(string[] args)
        {
            // Three arguments are needed because both commands read the document id from args[1]
            // and their second value from args[2]; the flag itself is only looked up anywhere in
            // the array.
            if (args.Length < 3)
            {
                Console.WriteLine("Params not set");
                return;
            }

            // connection params
            var settings = new AppSettings();

            // create client api and connect
            var api = new ClientApi();
            Console.WriteLine("Connecting to server " + settings.ConnectionParams.Server);
            api.Connect(settings);
            Console.WriteLine("Connected");

            // get repository api for executing server commands
            var remoteApi = api.GetRemoteApi();

            // run command
            if (args.Contains("-m"))
            {
                RunMergeCommand(args, remoteApi);
            }
            if (args.Contains("-s"))
            {
                RunSignCommand(args, remoteApi);
            }

            Console.WriteLine("Done");
        }

        private static void RunMergeCommand(string[] args, IRepository repository)
        {
            // Guid.Parse throws on a malformed id, ending the program before any server call.
            var documentId = Guid.Parse(args[1]);
            var path = args[2];

            var serviceApi = repository.GetServerCommandProxy<IXpsServiceApi>(XpsServerConstants.XpsServiceName);
            var result = serviceApi.MergeXpsDocument(documentId);
            // An existing file is removed only once the merged XPS has arrived, so the written XPS
            // never mixes with old content and a failed merge leaves the file as it was.
            if (File.Exists(path)) File.Delete(path);
            File.WriteAllBytes(path, result);
        }
        private static void RunSignCommand(string[] args, IRepository repository)
        {
            var documentId = Guid.Parse(args[1]);
            // int.Parse throws if args[2] is not a whole number.
            var passportId = int.Parse(args[2]);

            var serviceApi = repository.GetServerCommandProxy<IXpsServiceApi>(XpsServerConstants.XpsServiceName);
            serviceApi.SignDocument(documentId, passportId);
        }
    }
}
