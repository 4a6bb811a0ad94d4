/*
 * Tests DocumentManagementUtility's registry file creation, document unique ids, temporary files
 * and byte comparison, along with the ConvertUtil and FileUtil helpers. IDManagerClient holds its
 * counters in process-wide memory. A test therefore defines a counter with DefineCounter, then
 * names it as the first item under the "DOC" key of the context's IdMapping, before any id is
 * drawn. Each test uses its own counter name, so the values one test draws do not shift another's.
 */
using System;
using System.Collections;
using System.IO;
using IDManager.Proxy;
using MinoTia.DocumentManagement;
using MinoTia.HL7.ITS;
using Referral;
using Xunit;

namespace MinoTia.Utilities.Tests
{
    public class DocumentManagementUtilityTests
    {
        [Fact]
        public void CreateFileCarriesTheRegistryMetadata()
        {
            // The next id is 500. CreateFile's uniqueId takes it, so the later GetDocumentUniqueId
            // call sees 501.
            IDManagerClient.DefineCounter("DOC-TEST", 500);
            DMContext context = Program.ReferralContext();
            context.IdMapping["DOC"] = new ArrayList { "DOC-TEST" };
            // True only once the "DOC" mapping names a counter that the ID Manager has defined.
            Assert.True(DocumentManagementUtility.IsCounterMapped(Program.REFERRAL_NOTE, context));

            // The arguments are the file name, the format code, the MIME type and the content. The
            // three bytes give a Size of 3.
            IFile file = DocumentManagementUtility.CreateFile(context, "referral.xml", "urn:ihe:pcc:xds-ms:2007", "text/xml", new byte[] { 1, 2, 3 });

            // The size is compared as 3L because a boxed int does not equal a boxed long.
            Assert.Equal(new object[] { "referral.xml", "text/xml", "DOCUMENT", 3L }, new object[] { file.Name, file.MimeType, file.ItemType, file.Size });
            Assert.Same(context.OrganizationId, file.Properties["authorInstitution"]);
            // "N" is the value expected when the encounter has no confidentiality code.
            // HL7UtilTests shows "R" once the encounter has one.
            Assert.Equal("N", ((CV)file.Properties["confidentialityCode"]).code);
            Assert.Equal("urn:ihe:pcc:xds-ms:2007", ((CV)file.Properties["formatCode"]).code);
            Assert.Equal("HOSP", ((CV)file.Properties["healthCareFacilityTypeCode"]).code);
            Assert.Equal("CARD", ((CV)file.Properties["practiceSettingCode"]).code);
            // The source patient id is the root and the extension joined with "^".
            Assert.Equal("1.2.40.0.34.99.1^P-4711", file.Properties["sourcePatientId"]);
            var uniqueId = (II)file.Properties["uniqueId"];
            // The root matches the set-id root in HL7UtilTests. The extension is the counter value
            // that CreateFile drew.
            Assert.Equal(new[] { "1.2.40.0.34.99", "500" }, new[] { uniqueId.root, uniqueId.extension });
            var serviceTime = (IVL_TS)file.Properties["serviceTime"];
            // Both bounds hold the encounter's single effective time.
            Assert.Equal(new DateTime?[] { new DateTime(2026, 12, 1, 9, 30, 0), new DateTime(2026, 12, 1, 9, 30, 0) }, new[] { serviceTime.DateStart, serviceTime.DateEnd });
            // CreateFile advanced the counter once. GetDocumentUniqueId then takes 501 and
            // advances the counter again.
            Assert.Equal("501", DocumentManagementUtility.GetDocumentUniqueId(context, "").extension);
        }

        [Fact]
        public void DocumentCounterMustBeMappedAndDefined()
        {
            DMContext context = Program.ReferralContext();
            // With no "DOC" entry in IdMapping there is no counter name at all, and
            // GetDocumentUniqueId throws a plain Exception with a fixed message.
            Assert.False(DocumentManagementUtility.IsCounterMapped(Program.REFERRAL_NOTE, context));
            Assert.Equal("ID Manager Document Counter not found", Assert.Throws<Exception>(() => DocumentManagementUtility.GetDocumentUniqueId(context, "")).Message);

            // Here the mapping names a counter that was never defined. IsCounterMapped stays
            // false, and the error message carries the counter name, which arises from the
            // FaultException that IDManagerClient throws for an unknown counter.
            context.IdMapping["DOC"] = new ArrayList { "NEVER-DEFINED" };
            Assert.False(DocumentManagementUtility.IsCounterMapped(Program.REFERRAL_NOTE, context));
            Assert.Equal("ID Manager Error : NEVER-DEFINED", Assert.Throws<Exception>(() => DocumentManagementUtility.GetDocumentUniqueId(context, "")).Message);
        }

        [Fact]
        public void FilesAndBytesAreWrittenAndCompared()
        {
            // Round trip through ConvertUtil: the bytes decode back to the same text.
            byte[] data = ConvertUtil.GetBytes("Reason for referral");
            Assert.Equal("Reason for referral", ConvertUtil.GetString(data));

            // This overload writes the named file into the system temp folder and returns its
            // path. The GUID keeps the name unique between runs.
            string temp = DocumentManagementUtility.CreateFile("referral-" + Guid.NewGuid() + ".txt", data);
            // A separator is appended because GetTempPath ends with one and GetDirectoryName does
            // not.
            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(temp) + Path.DirectorySeparatorChar);
            Assert.True(DocumentManagementUtility.CompareArrays(data, System.IO.File.ReadAllBytes(temp)));
            // Writing null content over an existing file leaves it empty rather than throwing.
            DocumentManagementUtility.CreateFileOnDisk(temp, null);
            Assert.Empty(System.IO.File.ReadAllBytes(temp));
            DocumentManagementUtility.DeleteTempFile(temp);
            Assert.False(System.IO.File.Exists(temp));
            // Deleting a path whose folder does not exist must not throw.
            DocumentManagementUtility.DeleteTempFile(Path.Combine(temp, "no-such-folder", "file"));

            // Only the last dot counts, and the extension keeps its dot. A name with no dot gives
            // a null extension and comes back unchanged from RemoveExtension.
            Assert.Equal(".txt", FileUtil.GetExtension("referral.2026.txt"));
            Assert.Equal("referral.2026", FileUtil.RemoveExtension("referral.2026.txt"));
            Assert.Null(FileUtil.GetExtension("referral"));
            Assert.Equal("referral", FileUtil.RemoveExtension("referral"));
        }

        [Fact]
        public void CompareArraysComparesNullsLengthsAndBytes()
        {
            // Two nulls compare equal, while null against an empty array does not. Next comes a
            // length mismatch, then equal lengths with one differing byte.
            Assert.True(DocumentManagementUtility.CompareArrays(null, null));
            Assert.False(DocumentManagementUtility.CompareArrays(new byte[0], null));
            Assert.False(DocumentManagementUtility.CompareArrays(new byte[] { 1 }, new byte[] { 1, 2 }));
            Assert.False(DocumentManagementUtility.CompareArrays(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
        }
    }
}
