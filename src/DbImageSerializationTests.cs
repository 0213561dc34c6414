/*
 * NUnit tests check that an Employee survives a save and load through a NinjaDbPro database, both
 * without and with a WriteableBitmap picture. Each test opens a fresh database, saves, loads by
 * EmployeeId and compares the result; teardown deletes it. The image test checks the loaded
 * picture's size, DPI and format, then encodes the original and loaded bitmaps to JPEG files and
 * compares their bytes.
 */
using System;
using TortaliaSoftware.NinjaDatabasePro;
using System.IO;
using System.Windows.Media.Imaging;
using Ninja_Database_Pro_Tests.TestClasses;
using TortaliaSoftware.CompareNetObjects;
using NUnit.Framework;

namespace Ninja_Database_Pro_Tests
{
    [TestFixture]
    public class DbImageSerializationTests
    {
        private NinjaDbPro _ninjaDbPro;
        private CompareObjects _compareObjects = new CompareObjects();

        [TestFixtureSetUp]
        public void TestFixtureSetup()
        {
        }

        [TestFixtureTearDown]
        public void TestFixtureTearDown()
        {
        }

        [SetUp]
        public void Initialize()
        {
            // A new instance is created before every test, and Cleanup deletes this database after
            // each one.
            _ninjaDbPro = new NinjaDbPro("ImageDir", "ImageDb");
        }

        [TearDown]
        public void Cleanup()
        {
            try
            {
                // The database is closed before deletion only when open; the empty catch keeps
                // cleanup failures from failing a test.
                if (_ninjaDbPro.IsDatabaseOpen)
                    _ninjaDbPro.CloseDatabase();
                _ninjaDbPro.DeleteEntireDatabase();
            }
            catch (Exception)
            {
            }
        }

        [Test]
        public void TestNullImage()
        {
            Employee emp = new Employee();
            emp.BirthDate = DateTime.Now;
            emp.CreditScore = 700;
            emp.PhoneNum = "5555550100";

            _ninjaDbPro.OpenDatabase();
            // Picture is never set here, so this checks that a null picture round-trips.
            _ninjaDbPro.Save(emp);

            Employee empLoaded = _ninjaDbPro.Load<Employee>(emp.EmployeeId);
            if (!_compareObjects.Compare(emp, empLoaded))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void TestPopulatedImage()
        {
            Employee emp = new Employee();
            emp.BirthDate = DateTime.Now;
            emp.CreditScore = 700;
            emp.PhoneNum = "5555550100";

            //Create a bitmap, make sure it can round trip, then assign it to a class
            string imagePath = Path.Combine(CurrentDir(), "Vacation179.jpg");               
            emp.Picture = GetWritableBitmap(imagePath);
            string imagePath2 = Path.Combine(CurrentDir(), "Vacation179Copy1.jpg");
            // The original is written through the same encoder as the loaded copy, so the byte
            // check compares two re-encodings rather than the source file.
            SaveWritableBitmap(emp.Picture, imagePath2);

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(emp);
            Employee empLoaded = _ninjaDbPro.Load<Employee>(emp.EmployeeId);
            Assert.IsNotNull(empLoaded.Picture);
            // These checks run before the byte comparison, so a size or format mismatch fails with
            // a clearer message.
            Assert.AreEqual(emp.Picture.PixelHeight, empLoaded.Picture.PixelHeight);          
            Assert.AreEqual(emp.Picture.PixelWidth, empLoaded.Picture.PixelWidth);      
            Assert.AreEqual(emp.Picture.DpiX, empLoaded.Picture.DpiX);          
            Assert.AreEqual(emp.Picture.DpiY, empLoaded.Picture.DpiY);          
            Assert.AreEqual(emp.Picture.Format, empLoaded.Picture.Format);

            string imagePath3 = Path.Combine(CurrentDir(), "Vacation179Copy2.jpg");
            SaveWritableBitmap(empLoaded.Picture, imagePath3);

            byte[] originalBytes = File.ReadAllBytes(imagePath2);
            byte[] newBytes = File.ReadAllBytes(imagePath3);

            // Equal bytes require the loaded bitmap to encode exactly as the original did, pixel
            // for pixel.
            if (!_compareObjects.Compare(originalBytes, newBytes))
                Assert.Fail(_compareObjects.DifferencesString);           
           
        }

        /// <summary>
        /// Convert from a jpg to a WriteableBitmap
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private WriteableBitmap GetWritableBitmap(string fileName)
        {
            using (Stream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // PreservePixelFormat keeps the file's own pixel format, which the Format
                // assertion later compares.
                JpegBitmapDecoder decoder = new JpegBitmapDecoder(
                    fileStream,
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.Default);

                // Only the first frame is used; a JPEG decoder yields a single frame here.
                var sourceBitmap = decoder.Frames[0];
                // The WriteableBitmap is built before the using block closes the stream.
                return new WriteableBitmap(sourceBitmap);
            }
        }

        /// <summary>
        /// Save to a jpg
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="fileName"></param>
        private void SaveWritableBitmap(WriteableBitmap bitmap, string fileName)
        {
            // File.Create overwrites any file left by an earlier run.
            using (FileStream fileStream = File.Create(fileName))
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(fileStream);
            }
        }

        private string CurrentDir()
        {

            // All image files are read from and written to the application's base directory.
            return AppDomain.CurrentDomain.BaseDirectory;


        }
    }
}
