/*
 * Exercises the remedical service of a hosted FIS: scan data uploads, the failed-upload list and
 * re-uploads, and exams and report results on the new server (port 8303) and the old one (port
 * 9096). Uploads finish in the background. Each test therefore waits for the
 * RemedicalScanDataChanged notification that matches an upload's Id and status before it checks
 * any list. The helpers build a four-byte file in the host folder, a fixed patient and the
 * notification filter, and each test logs on with a fresh account.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;
using FISLib.Notification;
using FISLib.Remedical;
using FISLib.Vid;
using Xunit;

namespace FIS.Tests
{
    public class RemedicalTests
    {
        /// <summary>
        /// Four bytes are enough for a file to exist at the path; the tests vary whether it is
        /// still there when the upload runs.
        /// </summary>
        private static string NewFile(FisHost host, string name)
        {
            var path = Path.Combine(host.Folder, name);
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4 });
            return path;
        }

        private static FISPatientScanInfo Patient(string id)
        {
            // AgeUnit Month is checked again after the round trip in the first test.
            return new FISPatientScanInfo { PatientId = id, FirstName = "Ann", LastName = "Lee", IsMale = false, Age = 30, AgeUnit = FISAgeUnit.Month, CreateTime = new DateTime(2024, 1, 2) };
        }

        private static Func<JsonElement, bool> ScanData(string id, FISUploadStatus status)
        {
            // Both Id and Status must match, so a Failed notification never satisfies a wait for
            // Uploaded on the same Id.
            return p => p.GetProperty("VidData").GetProperty("Id").GetString() == id && p.GetProperty("VidData").GetProperty("Status").GetInt32() == (int)status;
        }

        /// <summary>
        /// Each test logs on with its own account: the stand-in server keeps every account's exams for the life of the process.
        /// </summary>
        private static string Account()
        {
            return "rem-" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void UploadsAFileOnTheNewServerAndListsItsExam()
        {
            using (var host = new FisHost())
            {
                host.Connect(8303, Account());
                var remedical = host.Service<IRemedicalService>();

                // The call returns an Id at once; the Uploaded state arrives later as a
                // notification.
                var id = remedical.UploadScanData("P1", "E1", "W1", NewFile(host, "a.vid"), FISVidType.SingleImage, "first", Patient("P1"));

                Assert.NotNull(id);
                host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, ScanData(id, FISUploadStatus.Uploaded));
                Assert.Empty(remedical.LoadFailedScanDatas());
                var exam = Assert.Single(remedical.GetvCloudExamList());
                Assert.Equal("E1", exam.ExamPairInfo.ExamIdInUSMachine);
                Assert.Equal(FISAgeUnit.Month, exam.PatientScanInfo.AgeUnit);
                // The collecting record code is the server-side exam Id that the upload went into.
                Assert.Equal(exam.ExamPairInfo.ExamIdInServer, remedical.GetCollcetingRecordCode());
                Assert.True(remedical.FinishvCloudExam("E1"));
                // FinishvCloudExam takes the machine's exam Id, while GetvCloudExamInfo takes the
                // server's.
                Assert.Equal(FISExamRecordStatus.Finished, remedical.GetvCloudExamInfo(exam.ExamPairInfo.ExamIdInServer).RecordStatus);
            }
        }

        [Fact]
        public void AFileGoneBeforeItsUploadFailsAndIsUploadedAgainById()
        {
            using (var host = new FisHost())
            {
                host.Connect(8303, Account());
                var remedical = host.Service<IRemedicalService>();
                var file = NewFile(host, "b.vid");

                // A path that does not exist returns null and adds nothing to the failed list,
                // which later holds only one entry.
                Assert.Null(remedical.UploadScanData("P1", "E1", "W1", file + ".missing", FISVidType.Movie, "none", Patient("P1")));
                var id = remedical.UploadScanData("P1", "E1", "W1", file, FISVidType.Movie, "gone", Patient("P1"));
                // Moving the file away right after the call makes the background upload find it
                // gone and fail.
                File.Move(file, file + ".away");

                host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, ScanData(id, FISUploadStatus.Failed));
                Assert.Equal(id, Assert.Single(remedical.LoadFailedScanDatas()).Id);
                Assert.Empty(remedical.GetvCloudExamList());

                // Once the file is back at its path, a re-upload by Id succeeds and the exam
                // appears.
                File.Move(file + ".away", file);
                remedical.ReUploadScanDataByIds(new[] { id });

                host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, ScanData(id, FISUploadStatus.Uploaded));
                Assert.Empty(remedical.LoadFailedScanDatas());
                Assert.Single(remedical.GetvCloudExamList());
            }
        }

        [Fact]
        public void ReportResultIsAFailureForAnUnknownExamAndASuccessWithImagesForAKnownOne()
        {
            using (var host = new FisHost())
            {
                host.Connect(8303, Account());
                var remedical = host.Service<IRemedicalService>();
                var id = remedical.UploadScanData("P1", "E1", "W1", NewFile(host, "c.vid"), FISVidType.SingleImage, "report", Patient("P1"));
                host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, ScanData(id, FISUploadStatus.Uploaded));

                remedical.UploadReportData(new FISReportInfoDTO { PatientId = "P1", ExamId = "unknown", ReportId = "R0" });
                // The unknown exam fails, while the known exam with a PDF succeeds and yields one
                // report entry with one image.
                remedical.UploadReportData(new FISReportInfoDTO { PatientId = "P1", ExamId = "E1", ReportId = "R1", PdfFilePath = NewFile(host, "r.pdf") });

                // Each wait filters by ReportId, so the order in which the two results arrive does
                // not matter.
                Assert.False(host.WaitForNotification(FISNotificationType.UploadReportResultChanged, p => p.GetProperty("ReportId").GetString() == "R0").GetProperty("IsSuccess").GetBoolean());
                Assert.True(host.WaitForNotification(FISNotificationType.UploadReportResultChanged, p => p.GetProperty("ReportId").GetString() == "R1").GetProperty("IsSuccess").GetBoolean());
                Assert.Single(Assert.Single(remedical.GetReportImages("P1", "E1")).ReportImages);
            }
        }

        [Fact]
        public void UploadsIntoTheNamedExamRecordAndIntoTheLivingConsultationsRecord()
        {
            using (var host = new FisHost())
            {
                host.Connect(8303, Account());
                var remedical = host.Service<IRemedicalService>();
                var first = remedical.UploadScanData("P1", "E1", "W1", NewFile(host, "e.vid"), FISVidType.SingleImage, "first", Patient("P1"));
                host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, ScanData(first, FISUploadStatus.Uploaded));
                var record = remedical.GetCollcetingRecordCode();
                // Clearing the cache drops the collecting record code to null; the uploads below
                // pass the saved code explicitly.
                remedical.ClearExamRecorderCache();
                Assert.Null(remedical.GetCollcetingRecordCode());

                var named = remedical.UploadScanData("P1", "E2", "W1", NewFile(host, "f.vid"), FISVidType.SingleImage, "named", Patient("P1"), record);
                // While a consultation is marked active, the upload goes into the consultation's
                // record, as the final exam list shows.
                LiveVideoStatusChecker.Instance.SetConsultationStatus(true, "CONSULTATION-1");
                try
                {
                    var living = remedical.UploadScanData("P1", "E3", "W1", NewFile(host, "g.vid"), FISVidType.SingleImage, "living", Patient("P1"), record);
                    host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, ScanData(living, FISUploadStatus.Uploaded));
                }
                finally
                {
                    // The checker is a shared instance, so its status is reset even if the wait
                    // above throws.
                    LiveVideoStatusChecker.Instance.SetConsultationStatus(false, null);
                }

                host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, ScanData(named, FISUploadStatus.Uploaded));
                // Ordering puts the saved record first, so the comparison holds whatever order the
                // server lists exams in. Only two exams exist, so E2 joined the existing record.
                Assert.Equal(new[] { record, "CONSULTATION-1" }, remedical.GetvCloudExamList().Select(e => e.ExamPairInfo.ExamIdInServer).OrderBy(c => c == record ? 0 : 1));
            }
        }

        [Fact]
        public void OldServerUploadsListsDeletesAndGivesReportImagesByPatientButNoExams()
        {
            using (var host = new FisHost())
            {
                // The first upload argument below is "ignored"; the report lookup at the end goes
                // by the patient object's Id, P9.
                var status = host.Connect(9096, Account());
                var remedical = host.Service<IRemedicalService>();
                var file = NewFile(host, "d.vid");

                var id = remedical.UploadScanData("ignored", "E1", "W1", file, FISVidType.SingleImage, "old", Patient("P9"));
                var gone = remedical.UploadScanData("ignored", "E1", "W1", NewFile(host, "gone.vid"), FISVidType.SingleImage, "old", Patient("P9"));
                // Deleting the file straight after the call makes that upload fail.
                File.Delete(Path.Combine(host.Folder, "gone.vid"));

                host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, ScanData(id, FISUploadStatus.Uploaded));
                host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, ScanData(gone, FISUploadStatus.Failed));
                Assert.Equal(gone, Assert.Single(remedical.LoadFailedScanDatas()).Id);
                // DeleteScanData takes the file path, not the Id, and raises a Delete change
                // notification.
                remedical.DeleteScanData(Path.Combine(host.Folder, "gone.vid"));
                host.WaitForNotification(FISNotificationType.RemedicalScanDataChanged, p => p.GetProperty("ChangeType").GetInt32() == (int)FISVidDataChangedType.Delete);
                Assert.Empty(remedical.LoadFailedScanDatas());
                // The old server keeps no exams, so finishing one fails and the report upload
                // reports failure.
                Assert.Empty(remedical.GetvCloudExamList());
                Assert.False(remedical.FinishvCloudExam("E1"));
                remedical.UploadReportData(new FISReportInfoDTO { PatientId = "P9", ExamId = "E1", ReportId = "R9" });
                Assert.False(host.WaitForNotification(FISNotificationType.UploadReportResultChanged, p => p.GetProperty("ReportId").GetString() == "R9").GetProperty("IsSuccess").GetBoolean());

                // the remote doctor writes the report for the patient on the old server
                Assert.True(vCloudStandInServer.Instance.StoreReport(status.UniqueId, new ReportInfoDTO("P9", "E1", "R9", NewFile(host, "r9.pdf"), null, "Liver", "Abdomen", "en", null)));
                Assert.Single(remedical.GetReportImages("P9", null));
            }
        }
    }
}
