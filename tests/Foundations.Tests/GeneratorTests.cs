using System.Diagnostics;
using ValtaTo.Utilities;
using Xunit;

namespace Foundations.Tests
{
    /// <summary>
    /// The front-end enum and model generator (006) run as a program over the built web assembly.
    /// </summary>
    public class GeneratorTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "generated-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(folder, true);

        private static void Generate(params string[] commands)
        {
            string generator = Path.Combine(BuiltPrograms.OutputFolder("006_FrontendEnumGenerator", "net10.0"), "FrontendEnumGenerator.dll");
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
            start.ArgumentList.Add(generator);
            foreach (string command in commands)
                start.ArgumentList.Add(command);
            using Process process = Process.Start(start);
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }

        [Fact]
        public void TheWebAssembly_GivesTheUtilitiesEnumsInTypeScriptAndJavaScript_AndAModelPerApiDTO()
        {
            Directory.CreateDirectory(Path.Combine(folder, "apidto"));
            Generate("dll:" + typeof(Helper).Assembly.Location, "ts:" + Path.Combine(folder, "enums.ts"), "js:" + Path.Combine(folder, "enums.js"), "apidto:" + Path.Combine(folder, "apidto") + "/");

            string ts = File.ReadAllText(Path.Combine(folder, "enums.ts")), js = File.ReadAllText(Path.Combine(folder, "enums.js"));
            Assert.Contains("export namespace FoundationsEnums {", ts);
            Assert.Contains("\texport enum HLDataType {\r\n" + string.Concat(Enum.GetValues<Helper.HLDataType>().Select(value => "\t\t" + value + " = " + (int)value + ",\r\n")) + "\t}", ts);
            // an alias keeps its own name, with the value it shares
            Assert.Contains("\texport enum OperationType {\r\n\t\tInsert = 0,\r\n\t\tINSERT = 0,\r\n\t\tUpdate = 1,\r\n\t}", ts);
            Assert.Contains("\t\"HLDataType\" : {\r\n" + string.Concat(Enum.GetValues<Helper.HLDataType>().Select(value => "\t\t\"" + value + "\" : " + (int)value + ",\r\n")) + "\t},", js);

            string model = File.ReadAllText(Path.Combine(folder, "apidto", "InviteApiDTO_Invitees.ts"));
            Assert.Contains("import {InviteApiDTO_Invitee} from \"./InviteApiDTO_Invitee\";", model);
            Assert.Contains("class InviteApiDTO_Invitees extends FoundationsModel", model);
            Assert.Contains("getInvitees(): InviteApiDTO_Invitee[] {\r\n            return this.get(\"invitees\");", model);
            Assert.Contains("setMessage(val: string): void {\r\n            this.set(\"message\", val);", model);
            Assert.Contains("getMessageResults(): any[]", model);
        }

        [Fact]
        public void WithoutAnAssembly_NothingIsWritten()
        {
            Generate("ts:" + Path.Combine(folder, "enums.ts"), "js:" + Path.Combine(folder, "enums.js"));
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }
    }
}
