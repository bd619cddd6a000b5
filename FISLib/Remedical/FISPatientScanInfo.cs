/*
 * Carries patient and exam details sent with scan data and reports. Most fields are nullable so an
 * unset value differs from zero, false or the first enum member, and the obstetric, gynecological,
 * urology, heart and animal sections are separate objects that stay null when not filled.
 */
using System;

namespace FISLib.Remedical
{
    /// <summary>
    /// 病人检查信息
    /// </summary>
    public class FISPatientScanInfo
    {
        public string PatientId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Phone { get; set; }

        public string IdentityCard { get; set; }

        public string InsuranceCode { get; set; }

        public DateTime? Birthday { get; set; }

        public bool? IsMale { get; set; }

        public double? Height { get; set; }

        public double? Weight { get; set; }

        /// <summary>
        /// Unlike ExamTime, CreateTime is not nullable and reads as DateTime.MinValue when never
        /// set.
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Age with AgeUnit and the separate year, month, week and day counts are independent
        /// fields; nothing in these types keeps them consistent.
        /// </summary>
        public int? Age { get; set; }

        /// <summary>
        /// Nullable so an unset unit is not read as Year, the zero member.
        /// </summary>
        public FISAgeUnit? AgeUnit { get; set; }

        public int? AgeYears { get; set; }

        public int? AgeMonths { get; set; }

        public int? AgeWeeks { get; set; }

        public int? AgeDays { get; set; }

        public string Operator { get; set; }

        public string AttendingDoctor { get; set; }

        public string RefDr { get; set; }

        public FISPatientOBScanInfo PatientObInfo { get; set; }

        public FISPatientGYNScanInfo PatientGynInfo { get; set; }

        public FISPatientURScanInfo PatientUrInfo { get; set; }

        public FISPatientHeartInfo PatientHeartInfo { get; set; }

        public FISAnimalDetail AnimalDetail { get; set; }

        public DateTime? ExamTime { get; set; }
    }

    /// <summary>
    /// 年龄单位
    /// </summary>
    public enum FISAgeUnit
    {
        Year,
        Month,
        Week,
        Day,
    }

    /// <summary>
    /// 产科信息
    /// </summary>
    public class FISPatientOBScanInfo
    {
        public int? FetusNumber { get; set; }

        public double? BBT { get; set; }

        public DateTime? EstimateDueDate { get; set; }

        /// <summary>
        /// GestationalAge is free text, while GestationalAgeOrigin is a plain int, so codes outside
        /// the documented ones are not rejected.
        /// </summary>
        public string GestationalAge { get; set; }

        /// <summary>
        /// 孕龄起算方式：0末次月经(Onset)、1血管预警、2抽吸胚胎、4试管(IVF)、5自定义
        /// </summary>
        public int? GestationalAgeOrigin { get; set; }

        /// <summary>
        /// AB, Ectopic, Gravida, LMP and Para also appear in FISPatientGYNScanInfo; the two copies
        /// are separate and nothing here keeps them in step.
        /// </summary>
        public int? AB { get; set; }

        public int? Ectopic { get; set; }

        public int? Gravida { get; set; }

        public DateTime? LMP { get; set; }

        public int? Para { get; set; }

        public DateTime? LastExamDate { get; set; }

        public DateTime? IVF { get; set; }

        public string LGA { get; set; }

        public string OospermForm { get; set; }
    }

    /// <summary>
    /// 妇科信息
    /// </summary>
    public class FISPatientGYNScanInfo
    {
        public int? AB { get; set; }

        public int? Ectopic { get; set; }

        public int? Gravida { get; set; }

        public DateTime? LMP { get; set; }

        public int? Para { get; set; }
    }

    /// <summary>
    /// 泌尿信息
    /// </summary>
    public class FISPatientURScanInfo
    {
        public double? PPSACoefficient { get; set; }

        public double? PSA { get; set; }
    }

    /// <summary>
    /// 心脏信息
    /// </summary>
    public class FISPatientHeartInfo
    {
        public int? HighPR { get; set; }

        public int? LowPR { get; set; }

        public int? HR { get; set; }
    }

    /// <summary>
    /// 动物种类
    /// </summary>
    public enum FISAnimalSpecies
    {
        Canine,
        Feline,
        Equine,
        Bovine,
        Other,
    }

    /// <summary>
    /// 动物信息（兽用）
    /// </summary>
    public class FISAnimalDetail
    {
        /// <summary>
        /// Nullable so an unset species is not read as Canine, the zero member.
        /// </summary>
        public FISAnimalSpecies? Species { get; set; }

        public string Owner { get; set; }

        public string Breed { get; set; }
    }
}
