/*
 * Plain data types for appointment consultations. A record carries patient, device, doctor, expert
 * and hospital details. The filter, change-args, subscriber and recipient types describe list
 * queries, list updates and the parties in a session. None of the types holds logic; they only
 * carry values to and from the consultation service interface.
 */
using System;
using System.Collections.Generic;

namespace FISLib.Consultation
{
    /// <summary>
    /// 会诊记录（预约会诊）
    /// </summary>
    public class FISConsultationRecord
    {
        public string Id { get; set; }

        public string PatientName { get; set; }

        /// <summary>
        /// Stored as a raw int; this code defines no mapping from numbers to genders.
        /// </summary>
        public int PatientGenderType { get; set; }

        /// <summary>
        /// Kept as text rather than a number, so any age format the source supplies passes through
        /// unchanged.
        /// </summary>
        public string PatientAge { get; set; }

        public string PatientID { get; set; }

        /// <summary>
        /// Nullable, so a record can exist without a known birthday.
        /// </summary>
        public DateTime? PatientBirthday { get; set; }

        public string DeviceModel { get; set; }

        public string ScanDoctor { get; set; }

        public string PatientContactInfo { get; set; }

        public string PatientPastHistory { get; set; }

        public string PatientDiagnosis { get; set; }

        /// <summary>
        /// Same type as ExpertInfo, so both the requesting doctor and the expert carry only Id,
        /// Name and FullName.
        /// </summary>
        public FISDoctorInfo DoctorInfo { get; set; }

        public FISDoctorInfo ExpertInfo { get; set; }

        public FISOrganizationInfo PrimaryHosptial { get; set; }

        public FISOrganizationInfo CentralHospital { get; set; }

        /// <summary>
        /// Nullable, unlike CreateTime, because a record can exist before any appointment time is
        /// set; the filter's IsCreateTime chooses which of the two a date range applies to.
        /// </summary>
        public DateTime? AppointmentTime { get; set; }

        public DateTime CreateTime { get; set; }

        public string CheckPoint { get; set; }

        /// <summary>
        /// Raw int with no mapping defined here; compare against values supplied by the service.
        /// </summary>
        public int State { get; set; }

        public int QueuingNumber { get; set; }

        public FISDeviceInfo DeviceInfo { get; set; }

        public string ConsultationNumber { get; set; }

        public int QualityType { get; set; }

        /// <summary>
        /// Holds string tokens, not image data.
        /// </summary>
        public List<string> ImageTokens { get; set; }

        public string PatientUniqueKey { get; set; }
    }

    /// <summary>
    /// 医生信息
    /// </summary>
    public class FISDoctorInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }
    }

    /// <summary>
    /// 医院信息及其上下级医院
    /// </summary>
    public class FISOrganizationInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Each hospital lists hospitals above and below it using the same type, so the data can
        /// form a tree that is walked in either direction.
        /// </summary>
        public IEnumerable<FISOrganizationInfo> SuperiorHospitals { get; set; }

        public IEnumerable<FISOrganizationInfo> LowerHospitals { get; set; }
    }

    /// <summary>
    /// 会诊记录的筛选条件
    /// </summary>
    public class FISConsultationRecordFilter
    {
        /// <summary>
        /// Both bounds are nullable, so either can be left unset independently of the other.
        /// </summary>
        public DateTime? StartDateTime { get; set; }

        public DateTime? EndDateTime { get; set; }

        /// <summary>
        /// 时间范围按创建时间（否则按预约时间）
        /// </summary>
        public bool IsCreateTime { get; set; }

        public string Keyword { get; set; }

        /// <summary>
        /// Same hospital type as on FISOrganizationInfo, so a filter can reuse hospitals taken from
        /// a GetHospitalInfo result.
        /// </summary>
        public IEnumerable<FISOrganizationInfo> LowerHospitals { get; set; }

        public IEnumerable<FISOrganizationInfo> SuperiorHospitals { get; set; }
    }

    /// <summary>
    /// 会诊记录列表的改变
    /// </summary>
    public class FISConsultationRecordCollectionChangedArgs
    {
        /// <summary>
        /// Leaves both sequences null; readers should check for null before enumerating.
        /// </summary>
        public FISConsultationRecordCollectionChangedArgs()
        {
        }

        /// <summary>
        /// Stores the given sequences by reference, so a lazy sequence is enumerated only when a
        /// reader walks it.
        /// </summary>
        public FISConsultationRecordCollectionChangedArgs(IEnumerable<FISConsultationRecord> addedItems, IEnumerable<FISConsultationRecord> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IEnumerable<FISConsultationRecord> AddedItems { get; set; }

        public IEnumerable<FISConsultationRecord> RemovedItems { get; set; }
    }

    /// <summary>
    /// 拒绝会诊的订阅者
    /// </summary>
    public class FISConsultationSubscriberInfo
    {
        public string Id { get; set; }

        public string RoomId { get; set; }
    }

    /// <summary>
    /// 会诊请求的接收者
    /// </summary>
    public class FISRecipientInfo
    {
        public string Id { get; set; }

        /// <summary>
        /// The role travels with each recipient, so one request can address recipients with
        /// different roles.
        /// </summary>
        public FISConsultationRoleType RoleType { get; set; }
    }
}
