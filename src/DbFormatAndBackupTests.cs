/*
 * Tests how rows and the schema are encoded, plus backup, restore and XML export, each on a new
 * instance over MemoryDatabase storage that teardown disposes. Encryption settings are changed
 * between saving and loading, so each test shows what a read needs from the settings in force at
 * that moment.
 */
using System.Linq;
using System.Xml.Linq;
using Ninja_Database_Pro_Tests.TestClasses;
using NUnit.Framework;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.Serialization;

namespace Ninja_Database_Pro_Tests
{
    /// <summary>
    /// Encrypted rows, a caller's Encryptor, the encrypted schema, backups and XML export.
    /// </summary>
    [TestFixture]
    public class DbFormatAndBackupTests
    {
        private NinjaDbPro _ninjaDbPro;

        [SetUp]
        public void Initialize()
        {
            _ninjaDbPro = new NinjaDbPro("FormatDir", "FormatDb") { Storage = new MemoryDatabase() };
            _ninjaDbPro.OpenDatabase();
        }

        [TearDown]
        public void Cleanup()
        {
            _ninjaDbPro.Dispose();
        }

        [Test]
        public void EncryptedRowReadsOnlyUnderItsPassword()
        {
            _ninjaDbPro.DataFormat = EncodingFormat.Encrypted;
            // Format and password are set before the save, so the row is stored encrypted under
            // that password.
            _ninjaDbPro.EncryptionPassword = "right";
            Person person = _ninjaDbPro.Save(new Person { Name = "Secret" });

            _ninjaDbPro.EncryptionPassword = "wrong";
            // With a wrong password the load throws NinjaDbProException instead of giving a row.
            Assert.Throws<NinjaDbProException>(() => _ninjaDbPro.Load<Person>(person.PersonId));

            _ninjaDbPro.EncryptionPassword = "right";
            Assert.AreEqual("Secret", _ninjaDbPro.Load<Person>(person.PersonId).Name);
        }

        [Test]
        public void CallersEncryptorIsUsedForEncryptedRows()
        {
            XorEncryption encryption = new XorEncryption();
            _ninjaDbPro.Encryptor = encryption;
            _ninjaDbPro.DataFormat = EncodingFormat.Encrypted;
            _ninjaDbPro.EncryptionPassword = "pw";
            Person person = _ninjaDbPro.Save(new Person { Name = "Xor" });

            Assert.AreEqual("Xor", _ninjaDbPro.Load<Person>(person.PersonId).Name);
            // Nonzero counts show that both the write and the read went through the caller's
            // encryptor.
            Assert.Greater(encryption.EncryptCalls, 0);
            Assert.Greater(encryption.DecryptCalls, 0);
        }

        [Test]
        public void EncryptedSchemaDoesNotExportWithoutPassword()
        {
            _ninjaDbPro.SchemaEncryptionPassword = "schema";
            _ninjaDbPro.Save(new Person { Name = "John" });
            // The schema is exported with the database closed.
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.SchemaEncryptionPassword = null;
            // Once a schema password has been used, exporting without one throws.
            Assert.Throws<NinjaDbProException>(() => _ninjaDbPro.ExportSchema());

            _ninjaDbPro.SchemaEncryptionPassword = "schema";
            Assert.IsTrue(_ninjaDbPro.ExportSchema().Any(o => o.ClassName.StartsWith(typeof(Person).FullName)));
        }

        [Test]
        public void RestoreBringsBackRowsDeletedAfterBackup()
        {
            Person person = _ninjaDbPro.Save(new Person { Name = "Kept" });
            _ninjaDbPro.CloseDatabase();
            // The backup is taken while the database is closed, and Restore and DeleteBackup find
            // it again by its number, 1.
            _ninjaDbPro.Backup(1);
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Delete(person);
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.Restore(1);
            _ninjaDbPro.DeleteBackup(1);
            _ninjaDbPro.OpenDatabase();

            Assert.AreEqual("Kept", _ninjaDbPro.Load<Person>(person.PersonId).Name);
        }

        [Test]
        public void XmlExportTruncateImportKeepsRowsAndKeys()
        {
            _ninjaDbPro.Save(new Person { Name = "Ann" });
            _ninjaDbPro.Save(new Person { Name = "Bob" });

            string xml = _ninjaDbPro.ExportTableToXml<Person>();
            _ninjaDbPro.Truncate<Person>();
            _ninjaDbPro.ImportTableFromXml<Person>(xml);

            // The root element of the export is named after the row type.
            Assert.AreEqual("Person", XElement.Parse(xml).Name.LocalName);
            // Keys 1 and 2 come back unchanged, so the import keeps the exported keys instead of
            // assigning new ones.
            CollectionAssert.AreEqual(new[] { "1 Ann", "2 Bob" }, _ninjaDbPro.LoadAll<Person>().Select(o => o.PersonId + " " + o.Name));
        }

        /// <summary>
        /// An IEncryption that XORs every byte with 0x5A and counts its calls.
        /// </summary>
        private class XorEncryption : IEncryption
        {
            public int EncryptCalls { get; private set; }

            public int DecryptCalls { get; private set; }

            public byte[] Encrypt(byte[] data, string password, string salt, int blockSize, int keySize)
            {
                EncryptCalls++;
                // XOR with one fixed byte is its own inverse, so Decrypt undoes Encrypt; password,
                // salt and sizes are not used.
                return data.Select(o => (byte)(o ^ 0x5A)).ToArray();
            }

            public byte[] Decrypt(byte[] data, string password, string salt, int blockSize, int keySize)
            {
                DecryptCalls++;
                return data.Select(o => (byte)(o ^ 0x5A)).ToArray();
            }
        }
    }
}
