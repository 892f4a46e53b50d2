using System;
using System.Data.SQLite;
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace ExcelPlus.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void FirstRunCreatesEncryptedFileWithAdministratorOnce()
        {
            TestEnvironment.FreshSettings();
            Assert.True(Ins.ConnectDB());

            Ins.cmd.CommandText = "select count(*) from grzhb where zh=1";
            Assert.Equal(1, Convert.ToInt32(Ins.cmd.ExecuteScalar()));
            Ins.cmd.CommandText = "select qx from grzhb where zh=1";
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0x3f, 0x04, 0, 0 }, (byte[])Ins.cmd.ExecuteScalar());

            using (SQLiteConnection wrong = new SQLiteConnection("Data Source=" + TestEnvironment.SettingsFile + ";Password=wrong"))
            {
                Assert.ThrowsAny<SQLiteException>(() =>
                {
                    wrong.Open();
                    new SQLiteCommand("select count(*) from pzb", wrong).ExecuteScalar();
                });
            }
        }

        [Fact]
        public void WriteSettingsOfEachKindReadsBack()
        {
            TestEnvironment.FreshSettings();
            Ins.WriteSettings("hdsjkwj", "旧.db");
            Ins.WriteSettings("hdsjkwj", "账套.db");
            Ins.WriteSettings("zdljs", 7);
            Ins.WriteSettings("wjbb", new byte[] { 1, 0, 0, 0 });
            Ins.WriteSettings("flag", true);

            Ins.ReadSettings();
            Assert.Equal("账套.db", Ins.ActiveDataBase);
            Assert.Equal(7, Ins.MaxConn);
            Assert.Equal(7, Ins.ReadInt32("zdljs"));
            Assert.Equal(0, Ins.ReadInt32("absent"));
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, Ins.QuerySettingsByName("wjbb"));
            Assert.Equal(new byte[] { 1 }, Ins.QuerySettingsByName("flag"));
            Assert.Null(Ins.QuerySettingsByName("absent"));
            Assert.Equal(1, Ins.cmd.Parameters.Count);
        }

        [Fact]
        public void ServerAccountReadsBackAsWritten()
        {
            TestEnvironment.FreshSettings();
            Assert.False(Ins.ReadServerAccount());

            Ins.server_zh = 1001;
            Ins.server_zhm = "服务器1001";
            Ins.server_mm = "pw";
            Ins.server_tx = null;
            Ins.server_ktrq = 42;
            Ins.server_bz = null;
            Ins.WriteServerAccount();
            Ins.server_zhm = null;

            Assert.True(Ins.ReadServerAccount());
            Assert.Equal(1001, Ins.server_zh);
            Assert.Equal("服务器1001", Ins.server_zhm);
            Assert.Empty(Ins.server_tx);
            Assert.Equal(42, Ins.server_ktrq);
            Assert.Equal("", Ins.server_bz);
        }

        [Fact]
        public void RegistrationTextSplitsIntoNameAndCode()
        {
            Ins.StringRegInfo = "15AliceXYZ";
            Assert.Equal("Alice", Ins.RegName);
            Assert.Equal("XYZ", Ins.RegCode);

            Ins.StringRegInfo = "x";
            Assert.Equal("", Ins.RegName);
            Assert.Equal("", Ins.RegCode);
        }

        [Fact]
        public void SttHelpersWorkOnEncryptedFile()
        {
            Stt.DataBaseFile = Path.Combine(Path.GetTempPath(), "excelplus-stt.db");
            File.Delete(Stt.DataBaseFile);
            Assert.True(Stt.ConnectDB());
            Stt.cmd.CommandText = "create table djb(id integer primary key, hid, djlx, mc)";
            Stt.cmd.ExecuteNonQuery();
            Assert.Equal(0, Stt.GetMaxRowId("djb"));

            Stt.cmd.CommandText = "insert into djb values(null, 5, 0, '甲'), (null, 5, 1, '乙'), (null, 6, 0, '丙')";
            Stt.cmd.ExecuteNonQuery();
            Assert.Equal(3, Stt.GetLastInsertRowId());
            Assert.Equal(3, Stt.GetMaxRowId("djb"));
            Assert.Equal("乙", Stt.GetStringFieldById("djb", "mc", 2));
            Assert.Equal("", Stt.GetStringFieldById("djb", "mc", 9));
            Assert.Null(Stt.GetStringFieldById("djb", "nosuch", 2));
            Assert.Equal(6, Stt.GetInt32FieldById("djb", "hid", 3));

            Stt.DeleteFromTable("djb", 3);
            Assert.Equal(1, Stt.GetMaxRowIdWhere("djb"));
            Stt.DeleteByHid("djb", 5);
            Assert.Equal(0, Stt.GetMaxRowId("djb"));

            Stt.cmd.CommandText = "insert into djb values(null, 1, 0, '丁')";
            Stt.cmd.ExecuteNonQuery();
            Stt.ClearTable("djb");
            Assert.Equal(0, Stt.GetMaxRowId("djb"));
            Stt.DeleteTable("djb");
            Assert.Equal(0, Stt.GetInt32FieldById("djb", "hid", 1));
            Stt.conn.Close();
        }

        [Fact]
        public void BZip2CompressThenDecompressGivesTheBytesBack()
        {
            byte[] data = new byte[20000];
            new Random(1).NextBytes(data);
            MemoryStream compressed = new MemoryStream();
            BZip2.Compress(new MemoryStream(data), compressed, false, 9);
            MemoryStream result = new MemoryStream();
            BZip2.Decompress(new MemoryStream(compressed.ToArray()), result, false);
            Assert.Equal(data, result.ToArray());
        }

        [Fact]
        public void NTTaggedDataRoundTrip()
        {
            NTTaggedData data = new NTTaggedData();
            data.LastModificationTime = new DateTime(2020, 1, 2, 3, 4, 5);
            data.CreateTime = new DateTime(2019, 6, 7);
            data.LastAccessTime = new DateTime(2021, 8, 9);
            byte[] raw = data.GetData();
            Assert.Equal(32, raw.Length);

            NTTaggedData read = new NTTaggedData();
            read.SetData(raw, 0, raw.Length);
            Assert.Equal(10, read.TagID);
            Assert.Equal(data.LastModificationTime, read.LastModificationTime);
            Assert.Equal(data.CreateTime, read.CreateTime);
            Assert.Equal(data.LastAccessTime, read.LastAccessTime);
        }
    }
}
