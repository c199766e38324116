/*
 * Reads WH info and runs a WH migration, controlled by an onlyMarkAsMigrated flag.
 */
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public interface IMigrationModelDatamanager
    {
        WorkingHoursInfo GetWorkingHoursInfo();
        ValidationResponse MigrateWorkingHours(bool onlyMarkAsMigrated);
    }
}
