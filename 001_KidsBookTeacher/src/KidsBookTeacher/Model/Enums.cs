using System;

namespace KidsBookTeacher.Model
{
    public enum TeacherAccountType
    {
        Teacher = 0,
        /// <summary>A shared device whose registration is not finished.</summary>
        RegisteringDevice = 1
    }

    [Flags]
    public enum TeacherPermissionsEnum
    {
        None = 0,
        AccessAllGroups = 1,
        EditEvents = 2,
        EditStudent = 4,
        DeleteMessages = 8,
        RegisterFromOwnDevice = 16
    }

    public enum RegisterHoursTypeEnum
    {
        TeacherDoesntRegister = 0,
        Register = 1,
        RegisterWithGeoLocalization = 2
    }

    public enum VersionUpdateEnum
    {
        None = 0,
        RecommendedUpdate = 1,
        CompulsoryUpdate = 2
    }

    public enum EditionsEnum
    {
        BASIC = 0,
        ADVANCED = 1,
        PREMIUM = 2
    }

    [Flags]
    public enum SchoolFeaturesEnum
    {
        None = 0,
        PhotoEditor = 1,
        RollCall = 2,
        LongVideo = 4
    }

    [Flags]
    public enum SettingsEnum
    {
        None = 0,
        RegisterOnlyDuration = 1,
        IsolateTeacherMedia = 2,
        HIDE_PHOTOS_IN_GALERRY = 4
    }

    public enum CalendarEventType
    {
        Normal = 0,
        Closed = 1,
        Meeting = 2,
        Excursion = 3
    }

    public enum EventActionEnum
    {
        None = 0,
        OpenPopup = 1,
        OpenBrowser = 2,
        Call = 3
    }

    public enum DocumentType
    {
        Document = 0
    }

    /// <summary>Food is the default: ratings for breakfast and the dishes.</summary>
    public enum FoodTypeEnum
    {
        Food = 0,
        SolidFood = 1,
        MorningBottleFood = 2,
        Bottle = 3
    }

    /// <summary>Status of today's report, as UpdateStudentsStatus writes it.</summary>
    public enum ReportStatus
    {
        Empty = 1,
        Editing = 2,
        Sent = 4
    }

    /// <summary>The names are the texts offered for each deposition; slot 0 is replaced on the page.</summary>
    public enum PooTypeEnum
    {
        SinValor,
        Normal,
        Blanda,
        Líquida,
        Dura
    }

    /// <summary>
    /// Index of each item in Report.Values (one character each). Breaktfast..Bottle7 hold the
    /// meal ratings, or the bottle amounts of a bottle-fed pupil. The last member only counts them.
    /// </summary>
    public enum ReportItemType
    {
        Absent = 0,
        Attitude,
        Breaktfast,
        BreakfastSolid,
        FirstDish,
        SecondDish,
        Dessert,
        Snack,
        Bottle7,
        Milk1,
        Milk2,
        Diaper1,
        Diaper2,
        Sleep,
        Outdoor,
        Activity,
        Pee,
        Deposition1,
        Deposition2,
        Deposition3,
        Deposition4,
        Deposition5,
        Deposition6,
        ResultFecal,
        Litter,
        NoWipes,
        NoDiapers,
        NoClothes,
        NoCream,
        Potty,
        Count
    }

    public enum MessageTypeEnum
    {
        Direct = 0,
        Broadcast = 1,
        BroadcastGroup = 2
    }

    /// <summary>Teacher is 0: the cells show messages with Sender 0 as sent.</summary>
    public enum MessageSenderEnum
    {
        Teacher = 0,
        Parent = 1
    }
}
