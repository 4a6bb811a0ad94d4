/*
 * Writes byte arrays to files, compares arrays, and builds IFile records for documents of a
 * DMContext. CreateFile with a context fills the record's metadata from the context through
 * HL7Util. It ends by calling GetDocumentUniqueId, which asks the ID manager service for the next
 * value of the counter named by the context's "DOC" mapping. IsCounterMapped tests that counter
 * with a separate service call.
 */
using System.IO;
using System;
using MinoTia.HL7.ITS;
using MinoTia.Utilities;
using IDManager.Proxy;


namespace MinoTia.DocumentManagement
{
    public static class DocumentManagementUtility
    {
        public static string CreateFile(string fileName, byte[] data)
        {
            // An empty name gets a new unique temp file. Any other name is placed under the temp
            // folder, where FileMode.Create replaces an existing file. Null data leaves an empty
            // file, and the full path is returned.
            fileName = (fileName == "") ? Path.GetTempFileName() : Path.GetTempPath() + fileName;
            using (BinaryWriter w = new BinaryWriter(System.IO.File.Open(fileName, FileMode.Create, FileAccess.Write)))
            {
                if (data != null)
                    w.Write(data);
                w.Flush();
                w.Close();
            }
            return fileName;
        }

        /// <summary>
        /// Failures are traced, not thrown.
        /// </summary>
        public static void DeleteTempFile(string fileName)
        {
            try
            {
                System.IO.File.Delete(fileName);
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }

        public static void CreateFileOnDisk(string filePathFull, byte[] data)
        {
            using (BinaryWriter w = new BinaryWriter(System.IO.File.Open(filePathFull, FileMode.Create, FileAccess.Write)))
            {
                if (data != null)
                    w.Write(data);
                w.Flush();
                w.Close();
            }
        }
        /// <summary>
        /// Two arrays are equal when both are null, or when both are non-null with the same length
        /// and the same bytes in order. The XOR test returns false when exactly one of them is
        /// null.
        /// </summary>
        public static bool CompareArrays(byte[] ar1, byte[] ar2)
        {
            if (ar1 == null && ar2 == null)
                return true;
            if (ar1 == null ^ ar2 == null)
                return false;
            if (ar1.Length != ar2.Length)
                return false;
            for (int i = 0; i < ar1.Length; i++)
            {
                if (ar1[i] != ar2[i])
                    return false;
            }
            return true;
        }

        public static IFile CreateFile(DMContext context, string fileName, string formatCode, string mimeType, byte[] data)
        {
            IFile file = new File();

            file.Properties["authorInstitution"] = HL7Util.GetAuthorInstitutionId(context);

           
            
            file.Properties["confidentialityCode"] = HL7Util.GetConfidentialityCode(context);
            file.Data = data;
            file.Properties["formatCode"] = HL7Util.BuildCV(formatCode, "");
            // Falls back to the fixed HOSP code when the context has no facility type.
            CV healthCareFacilityTypeCode = context.HealthCareFacilityTypeCode == null ? 
                new CV { code = "HOSP", codeSystem = "2.16.840.1.113883.5.111" }: HL7Util.BuildCV(context.HealthCareFacilityTypeCode);
            file.Properties["healthCareFacilityTypeCode"] = healthCareFacilityTypeCode;
            file.ItemType = "DOCUMENT";
            file.MimeType = mimeType;
            file.Name = fileName;
            file.Properties["practiceSettingCode"] = HL7Util.BuildCV(context.PracticeSettingCode);

            // The context may supply no service time, so a start of now is filled in before
            // HL7Util.EnsureConsistency is applied.
            IVL_TS serviceTime = HL7Util.GetServiceTime(context);
            if (serviceTime == null)
                serviceTime = new IVL_TS();
            if (!serviceTime.DateStart.HasValue)
                serviceTime.DateStart = DateTime.Now;
            HL7Util.EnsureConsistency(ref serviceTime);
            file.Properties["serviceTime"] = serviceTime;
            file.Size = data == null ? 0 : data.Length;
            // The value is stored as root^extension; for example, root 1.2.3 and extension 42 give
            // "1.2.3^42".
            file.Properties["sourcePatientId"] = context.PatientId.root + "^" + context.PatientId.extension;
            // This calls the ID manager, so it throws when the context has no DOC mapping or the
            // service faults.
            file.Properties["uniqueId"] = GetDocumentUniqueId(context, "");

            return file;
        }

        /// <summary>
        /// Returns true only when the context maps DOC and a ShowNextID call for that counter
        /// returns without an exception; the value it returns is ignored.
        /// </summary>
        public static bool IsCounterMapped(string docType, DMContext context)
        {
            if (!context.IdMapping.ContainsKey("DOC"))
                return false;
            string documentCounter = context.IdMapping["DOC"][0].ToString();
            
            try
            {
                using (IDManager.Proxy.IDManagerClient idManager = new IDManagerClient())
                {
                    idManager.ShowNextID(documentCounter, new IDManager.DataContracts.NameValuePair[] { });
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Builds the id from the context's domain root and the next counter value. A missing DOC
        /// mapping or a service FaultException becomes an Exception with its own message, and other
        /// exceptions pass through unchanged.
        /// </summary>
        public static II GetDocumentUniqueId(DMContext context, string typeCode)
        {
            string documentCounter;

            if (context.IdMapping.ContainsKey("DOC"))
            {
                documentCounter = context.IdMapping["DOC"][0].ToString();
            }
            else throw new Exception("ID Manager Document Counter not found");


            try
            {
                using (IDManager.Proxy.IDManagerClient idManager = new IDManagerClient())
                {
                    string documentCounterValue = idManager.GetNextID(documentCounter, new IDManager.DataContracts.NameValuePair[] { });
                    return new MinoTia.HL7.ITS.II(context.DomainID.root, documentCounterValue);
                }
            }
            catch(System.ServiceModel.FaultException fe)
            {
                throw new Exception("ID Manager Error : " + documentCounter , fe);
            }
        }


    }
}
