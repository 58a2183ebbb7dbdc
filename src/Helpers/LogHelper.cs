using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace valdaRia.Core.Generator.Helpers;

public static class LogHelper
{
    // เทมเพลตข้อความ log ที่รวมฟิลด์มาตรฐาน (TraceId, Operation, Key, Content)
    private const string LogTemplate = "[TraceId: {TraceId}] | Op: {Operation} | Key: {Key} | {Content}";

    /// <summary>
    /// ดึง TraceId จาก Activity ปัจจุบัน หรือใช้ค่า manualTraceId ถ้าระบุ
    /// คืนค่า "N/A" ถ้าไม่มี tracing
    /// </summary>
    public static string GetTraceId(string? manualTraceId = null)
    {
        // An explicit trace id wins over the ambient Activity; an empty string is kept as is,
        // since only null falls through.
        return manualTraceId ?? Activity.Current?.TraceId.ToString() ?? "N/A";
    }

    /// <summary>
    /// บันทึก log ระดับ Warning พร้อม context (Operation, Key, Content, TraceId)
    /// ใช้สำหรับกรณีที่ดำเนินการต่อได้แต่ควรแจ้งเตือน
    /// </summary>
    public static void LogWarningWithContext(
        this ILogger logger,
        string operation,
        string key,
        string content,
        string? traceId = null,
        Exception? ex = null)
    {
        // Every context log uses the same template, so TraceId, Operation, Key and Content stay as
        // separate structured properties for querying.
        logger.LogWarning(ex, LogTemplate,
            GetTraceId(traceId), operation, key, content);
    }

    /// <summary>
    /// บันทึก log ระดับ Error พร้อม context (Operation, Key, Content, TraceId)
    /// แนบ Exception ได้ (ไม่บังคับ)
    /// </summary>
    public static void LogErrorWithContext(
        this ILogger logger,
        string operation,
        string key,
        string content,
        string? traceId = null,
        Exception? ex = null)
    {
        logger.LogError(ex, LogTemplate,
            GetTraceId(traceId), operation, key, content);
    }

    /// <summary>
    /// บันทึก log ระดับ Information พร้อม context (Operation, Key, Content, TraceId)
    /// ใช้สำหรับบันทึกสถานะทั่วไป
    /// </summary>
    public static void LogInfoWithContext(
        this ILogger logger,
        string operation,
        string key,
        string content,
        string? traceId = null)
    {
        // No exception parameter here, unlike the Warning and Error variants.
        logger.LogInformation(LogTemplate,
            GetTraceId(traceId), operation, key, content);
    }
}
