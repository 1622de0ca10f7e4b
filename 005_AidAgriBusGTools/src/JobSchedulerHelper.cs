/*
 * Builds a JobScheduler job description for any JobService subclass. The extension method maps the
 * .NET type to its Java class and wraps it in a ComponentName. It returns a builder already set as
 * periodic, persisted and network-constrained, which the caller finishes, builds and schedules
 * under one of the JobSchedulerJobId values.
 */
using Android.App.Job;
using Android.Content;
using Java.Lang;
using static Aid.AgriBusGTools.CheckMyBaseStationStatus;

namespace Aid.AgriBusGTools
{
    public static class JobSchedulerHelper
    {
        public enum JobSchedulerJobId
        {
            CheckMyBaseStationStatus = 1,
            CheckFirmwareDistribution = 2,
        }

        public static JobInfo.Builder CreateJobBuilderUsingJobId<T>(this Context context, int jobId, long intervalMillis = 0, bool isPersisted = true, NetworkType networkType = NetworkType.Any) where T : JobService
        {
            // JobServiceを継承した任意のサービスクラスを起動するコンポーネント名を作成。
            Class javaLangClass = Class.FromType(typeof(T));
            ComponentName componentName = new ComponentName(context, javaLangClass);

            return new JobInfo.Builder(jobId, componentName)
                .SetPeriodic(intervalMillis)
                .SetPersisted(isPersisted)
                .SetRequiredNetworkType(networkType);
        }
    }
}
