/*
 * Checks that NDependManager.CollectData turns a hand-written NDependMain.xml under
 * NDependOutput/1 into rows of Reports.mdb. The setup calls run in order on a fresh working
 * folder, which is made the current directory first. Query joins columns with '|' and rows with
 * ';'.
 */
using System;
using System.IO;
using Xunit;

namespace NEvolutionMetrics.Tests
{
    public class NDependManagerTests
    {
        [Fact]
        public void CollectDataAppliesItsImportRules()
        {
            string folder = ProgramTests.NewWorkingFolder(config => config.Replace("<RevisionNo>2</RevisionNo>", ""));
            Environment.CurrentDirectory = folder;
            Config.Load();
            Config.Validate();
            FileManager.SetupFolders();
            DatabaseManager.SetUpDatabase();
            Directory.CreateDirectory(Path.Combine(folder, "Results", "NDependOutput", "1"));
            // Values here are not plain numbers: a version suffix, NbMethods '-', NbFields '50%',
            // plus a STAT row.
            File.WriteAllText(Path.Combine(folder, "Results", "NDependOutput", "1", "NDependMain.xml"), @"<NDependMain>
  <AssembliesMetrics><Assembly Assembly='Core.Util v2.1.0.0' NbTypes='3' NbMethods='-' IsBadNbTypes='True' /></AssembliesMetrics>
  <TypesMetrics><TypeMetric TypeName='Parser' TypeNamespace='Core.Util' NbMethods='4' NbFields='50%' /></TypesMetrics>
  <CQLResult><Group><Query><Rows>
    <Row Name='STAT' FullName='STAT'><CC>0</CC><Ca>0</Ca><Ce>0</Ce><MethodLevel>0</MethodLevel><LOC>0</LOC><LOComment>0</LOComment><Parameters>0</Parameters><Variables>0</Variables><PercentageComment>0</PercentageComment><MethodRank>0</MethodRank></Row>
    <Row Name='Parse(String)' FullName='Core.Util.Parser.Parse(String)'><CC>1</CC><Ca>2</Ca><Ce>3</Ce><MethodLevel>4</MethodLevel><LOC>5</LOC><LOComment>6</LOComment><Parameters>7</Parameters><Variables>8</Variables><PercentageComment>9</PercentageComment><MethodRank>10</MethodRank></Row>
  </Rows></Query></Group></CQLResult>
</NDependMain>");

            NDependManager.CollectData();

            Assert.Equal("1|Core.Util|3|0", ProgramTests.Query(folder, "SELECT RevNo, Assembly, NbTypes, NbMethods FROM AssemblyMetric"));
            // TypeMetric expects Assembly Core, not Core.Util, and '50%' stored as 50.
            Assert.Equal("1|Core|Parser|Core.Util|4|50", ProgramTests.Query(folder, "SELECT RevNo, Assembly, TypeName, TypeNamespace, NbMethods, NbFields FROM TypeMetric"));
            // Only the Parse row is expected: the STAT row is left out, and PercentageComment and
            // MethodRank come back as 9.0 and 10.0, with Type Parser and Assembly Core.
            Assert.Equal("1|Parse(String)|Core.Util.Parser.Parse(String)|1|2|3|4|5|6|7|8|9.0|10.0|Parser|Core", ProgramTests.Query(folder, "SELECT * FROM MethodMetric"));
        }
    }
}
