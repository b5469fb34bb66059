namespace MSSchedulerSettings.Properties
{
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal static global::MSSchedulerSettings.Properties.Resources resourceInstance;

        internal Resources()
        {
            Resources2.ResourceKeyTable.i4XZZQcEBJ();
            Startup.StartupHelper.Initialize();
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null && IsInstanceNull())
                {
                    resourceMan = new global::System.Resources.ResourceManager("MSSchedulerSettings.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string AccessMaskEditor
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(0), resourceCulture);
            }
        }

        public static string AddCalendarItem
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(36), resourceCulture);
            }
        }

        public static string AddDefaultHolidays
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(70), resourceCulture);
            }
        }

        public static string AddNewApp
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(110), resourceCulture);
            }
        }

        public static string AddScheduleTime
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(132), resourceCulture);
            }
        }

        public static string AskAddHolidays
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(166), resourceCulture);
            }
        }

        public static string AskDeleteAllCalendarItems
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(198), resourceCulture);
            }
        }

        public static string AskDeleteCalendarItem
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(252), resourceCulture);
            }
        }

        public static string AskDeleteCalendarItems
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(298), resourceCulture);
            }
        }

        public static string Calendar
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(346), resourceCulture);
            }
        }

        public static string CalendarItemDayOfMonth
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(366), resourceCulture);
            }
        }

        public static string CalendarItemDayOfWeek
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(414), resourceCulture);
            }
        }

        public static string CalendarItemEnd
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(460), resourceCulture);
            }
        }

        public static string CalendarItemMonth
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(494), resourceCulture);
            }
        }

        public static string CalendarItemStart
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(532), resourceCulture);
            }
        }

        public static string CalendarItemType
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(570), resourceCulture);
            }
        }

        public static string CalendarItemWeekOfMonth
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(606), resourceCulture);
            }
        }

        public static string CaptionDeleteCalendarItem
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(656), resourceCulture);
            }
        }

        public static string CaptionDeleteEnableVar
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(710), resourceCulture);
            }
        }

        public static string CaptionDeleteItemVar
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(758), resourceCulture);
            }
        }

        public static string CommandsOff
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(802), resourceCulture);
            }
        }

        public static string CommandsOn
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(828), resourceCulture);
            }
        }

        public static string Date
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(852), resourceCulture);
            }
        }

        public static string DateOff
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(864), resourceCulture);
            }
        }

        public static string DayMonth
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(882), resourceCulture);
            }
        }

        public static string DayOfMonth
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(902), resourceCulture);
            }
        }

        public static string DayOfWeek
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(926), resourceCulture);
            }
        }

        public static string DeleteCalendarItem
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(948), resourceCulture);
            }
        }

        public static string DeleteCalendarItems
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(988), resourceCulture);
            }
        }

        public static string EditCalendarItem
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1030), resourceCulture);
            }
        }

        public static string EnableEvent
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1066), resourceCulture);
            }
        }

        public static string EnableVarDeleteWarn
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1092), resourceCulture);
            }
        }

        public static string EndDate
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1134), resourceCulture);
            }
        }

        public static string EndTime
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1152), resourceCulture);
            }
        }

        public static string ErrorReadingDocument
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1170), resourceCulture);
            }
        }

        public static string ErrorSavingDocument
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1214), resourceCulture);
            }
        }

        public static string ErrorValidatingDocument
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1256), resourceCulture);
            }
        }

        public static string EveryDay
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1306), resourceCulture);
            }
        }

        public static string EveryFriday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1326), resourceCulture);
            }
        }

        public static string EveryHour
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1352), resourceCulture);
            }
        }

        public static string EveryMinute
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1374), resourceCulture);
            }
        }

        public static string EveryMonday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1400), resourceCulture);
            }
        }

        public static string EverySaturday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1426), resourceCulture);
            }
        }

        public static string EverySunday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1456), resourceCulture);
            }
        }

        public static string EveryThursday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1482), resourceCulture);
            }
        }

        public static string EveryTuesday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1512), resourceCulture);
            }
        }

        public static string EveryWednesday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1540), resourceCulture);
            }
        }

        public static string ExecOffAtStartup
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1572), resourceCulture);
            }
        }

        public static string ExecOnAtStartup
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1608), resourceCulture);
            }
        }

        public static string GeneralLog
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1642), resourceCulture);
            }
        }

        public static string HttpRegistrationFailed
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1666), resourceCulture);
            }
        }

        public static string InvalidEndTime
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1714), resourceCulture);
            }
        }

        public static string InvalidStartTime
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1746), resourceCulture);
            }
        }

        public static string ItemVarDeleteWarn
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1782), resourceCulture);
            }
        }

        public static string Month
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1820), resourceCulture);
            }
        }

        public static string MonthDayAny_First
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1834), resourceCulture);
            }
        }

        public static string MonthDayAny_Last
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1872), resourceCulture);
            }
        }

        public static string MonthDayAny_NoDate
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1908), resourceCulture);
            }
        }

        public static string NewEventAccessLevel
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1948), resourceCulture);
            }
        }

        public static string NewEventAccessMask
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(1990), resourceCulture);
            }
        }

        public static string NewEventAccessRole
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2030), resourceCulture);
            }
        }

        public static string NewEventActionsOff
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2070), resourceCulture);
            }
        }

        public static string NewEventActionsOn
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2110), resourceCulture);
            }
        }

        public static string NewEventCalendar
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2148), resourceCulture);
            }
        }

        public static string NewEventEnableTag
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2184), resourceCulture);
            }
        }

        public static string NewEventExceptions
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2222), resourceCulture);
            }
        }

        public static string NewEventFriday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2262), resourceCulture);
            }
        }

        public static string NewEventMonday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2294), resourceCulture);
            }
        }

        public static string NewEventName
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2326), resourceCulture);
            }
        }

        public static string NewEventName1
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2354), resourceCulture);
            }
        }

        public static string NewEventSaturday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2384), resourceCulture);
            }
        }

        public static string NewEventSunday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2420), resourceCulture);
            }
        }

        public static string NewEventTag
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2452), resourceCulture);
            }
        }

        public static string NewEventThursday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2478), resourceCulture);
            }
        }

        public static string NewEventTitle
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2514), resourceCulture);
            }
        }

        public static string NewEventTitle1
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2544), resourceCulture);
            }
        }

        public static string NewEventTuesday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2576), resourceCulture);
            }
        }

        public static string NewEventType
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2610), resourceCulture);
            }
        }

        public static string NewEventValueOff
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2638), resourceCulture);
            }
        }

        public static string NewEventValueOn
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2674), resourceCulture);
            }
        }

        public static string NewEventWednesday
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2708), resourceCulture);
            }
        }

        public static string NewEventWeeklyPlan
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2746), resourceCulture);
            }
        }

        public static string No
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2786), resourceCulture);
            }
        }

        public static string RuntimeExt
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2794), resourceCulture);
            }
        }

        public static string SaveDoc
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2818), resourceCulture);
            }
        }

        public static string SelectableRuntime
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2836), resourceCulture);
            }
        }

        public static string StartDate
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2874), resourceCulture);
            }
        }

        public static string StartTime
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2896), resourceCulture);
            }
        }

        public static string StopServerStartedManually
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2918), resourceCulture);
            }
        }

        public static string Time
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2972), resourceCulture);
            }
        }

        public static string TimeOff
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(2984), resourceCulture);
            }
        }

        public static string WeeklyConflict
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3002), resourceCulture);
            }
        }

        public static string WeeklyItemAllDayEvent
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3034), resourceCulture);
            }
        }

        public static string WeeklyItemApplyRecurrence
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3080), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormCancel
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3134), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormDayOfWeek
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3186), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormDelete
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3244), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormDescription
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3296), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormEndTime
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3358), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormLabelColor
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3412), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormOk
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3472), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormStartTime
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3516), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormSubject
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3574), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormSubjectColor
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3628), resourceCulture);
            }
        }

        public static string WeeklyItemEditFormTitle
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3692), resourceCulture);
            }
        }

        public static string WeeklyItemRepeatEveryDay
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3742), resourceCulture);
            }
        }

        public static string WeeklyPlan
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3794), resourceCulture);
            }
        }

        public static string WeekOfMonth
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3818), resourceCulture);
            }
        }

        public static string Yes
        {
            get
            {
                return ResourceManager.GetString(Resources2.ResourceKeyTable.BaBZr6cspf(3844), resourceCulture);
            }
        }

        internal static bool IsInstanceNull()
        {
            return resourceInstance == null;
        }

        internal static global::MSSchedulerSettings.Properties.Resources GetInstance()
        {
            return resourceInstance;
        }
    }
}
