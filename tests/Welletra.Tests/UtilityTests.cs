/*
 * Checks that CrypterEngine round-trips strings, bytes and files and rejects a wrong phrase, and
 * that DateTimeConverter shifts every time slot from one zone to another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using LibCrypter;
using LibNotifier;
using WelletraController;
using Xunit;

namespace Welletra.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void CrypterGivesBackTheInputOnlyWithItsPhrase()
        {
            CrypterEngine engine = new CrypterEngine();
            byte[] buffer = engine.Encrypt("meet at nine");
            Assert.Equal("meet at nine", engine.Decrypt(buffer));
            // The byte-array overloads must round-trip as well as the string ones.
            Assert.Equal(new byte[] { 1, 2, 3 }, engine.DecryptInByte(engine.Encrypt(new byte[] { 1, 2, 3 })));

            CrypterEngine other = new CrypterEngine { Phrase = "another phrase" };
            // A different Phrase must make decryption throw with this message rather than return
            // wrong text.
            CryptographicException error = Assert.Throws<CryptographicException>(() => other.Decrypt(buffer));
            Assert.Equal("Secret Phrase is invalid.", error.Message);
        }

        [Fact]
        public void CrypterWritesAndReadsAFileInANewFolder()
        {
            // A uniquely named temp folder keeps runs apart; the finally block deletes it
            // recursively even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "crypter-" + Guid.NewGuid().ToString("N"));
            try
            {
                CrypterEngine engine = new CrypterEngine();
                // Neither folder nor sub exists yet, so WriteToFile has to create them.
                string file = Path.Combine(folder, "sub", "data.bin");
                byte[] data = engine.Encrypt(new string('x', 40000));
                engine.WriteToFile(file, data);
                Assert.Equal(data, engine.ReadFromFile(file));
                // Reading a file that does not exist gives null instead of throwing.
                Assert.Null(engine.ReadFromFile(Path.Combine(folder, "missing.bin")));
                // A path that cannot be written is reported, not passed over.
                Assert.ThrowsAny<UnauthorizedAccessException>(() => engine.WriteToFile(Path.Combine(folder, "sub"), data));
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ConverterMovesEverySlotToTheOtherZone()
        {
            // A fixed five-hour offset with no daylight rules shifts every slot by the same
            // amount.
            TimeZoneInfo plusFive = TimeZoneInfo.CreateCustomTimeZone("plus-five", TimeSpan.FromHours(5), "plus-five", "plus-five");
            DateTime start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc);
            List<TimeSlot> slots = new List<TimeSlot>
            {
                new TimeSlot { StartTime = start, EndTime = start.AddHours(1) },
                new TimeSlot { StartTime = start.AddDays(1), EndTime = start.AddDays(1).AddHours(2) }
            };

            List<TimeSlot> converted = DateTimeConverter.ConvertTimeZoneForTimeSlots(slots, TimeZoneInfo.Utc, plusFive);

            Assert.Equal(2, converted.Count);
            // For example, 08:00 UTC plus five hours is 13:00 and the 09:00 end becomes 14:00; the
            // second slot ends at 10:00 UTC the next day, which becomes 15:00.
            Assert.Equal(new DateTime(2026, 3, 2, 13, 0, 0), converted[0].StartTime);
            Assert.Equal(new DateTime(2026, 3, 2, 14, 0, 0), converted[0].EndTime);
            Assert.Equal(new DateTime(2026, 3, 3, 15, 0, 0), converted[1].EndTime);
            // A null list gives an empty list, not null or an exception.
            Assert.Empty(DateTimeConverter.ConvertTimeZoneForTimeSlots(null, TimeZoneInfo.Utc, plusFive));
        }
    }
}
