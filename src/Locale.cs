/// <summary>
/// Groups localization keys into nested static classes whose properties look up a fixed dotted key
/// through LanguageManager.GetValue on every read, with no caching, so the text always follows the
/// current language. Each key joins the class name and the property name, for example "Main.Play"
/// or "Pause.NoTask". Two helpers build keys at runtime: Tutorial.GetDetail adds a page number for
/// paged tutorial types, and Task.Get fills a per-task-type template with the task's count.
/// </summary>
public static class Locale
{
    public static class Main
    {
        /// <summary>
        /// A missing key logs a warning and returns null on every read of the property, not only
        /// the first.
        /// </summary>
        public static string Play { get { return LanguageManager.GetValue("Main.Play"); } }
        public static string About { get { return LanguageManager.GetValue("Main.About"); } }
        public static string Store { get { return LanguageManager.GetValue("Main.Store"); } }
    }

    public static class LocationSelect
    {
        public static string CommandCenter { get { return LanguageManager.GetValue("LocationSelect.CommandCenter"); } }
        public static string Laboratory { get { return LanguageManager.GetValue("LocationSelect.Laboratory"); } }
        public static string EngineBay { get { return LanguageManager.GetValue("LocationSelect.EngineBay"); } }
    }

    /// <summary>
    /// Inside Locale this nested class hides any outer type named Game, so code added here that
    /// needs the runtime Game must qualify it with global::.
    /// </summary>
    public static class Game
    {
        public static string Level { get { return LanguageManager.GetValue("Game.Level"); } }
        public static string LevelsUnlocked { get { return LanguageManager.GetValue("Game.LevelsUnlocked"); } }
        public static string GetToThePortal { get { return LanguageManager.GetValue("Game.GetToThePortal"); } }
        public static string Score { get { return LanguageManager.GetValue("Game.Score"); } }
        public static string HighScore { get { return LanguageManager.GetValue("Game.HighScore"); } }
        public static string LevelsComingSoon { get { return LanguageManager.GetValue("Game.LevelsComingSoon"); } }
        public static string BillingNotSupported { get { return LanguageManager.GetValue("Game.BillingNotSupported"); } }
    }

    public static class Pause
    {
        public static string Header { get { return LanguageManager.GetValue("Pause.Header"); } }
        public static string NoTask { get { return LanguageManager.GetValue("Pause.NoTask"); } }
    }

    public static class Tutorial
    {
        public static string Header { get { return LanguageManager.GetValue("Tutorial.Header"); } }
        public static string Tap { get { return LanguageManager.GetValue("Tutorial.Tap"); } }
        public static string Release { get { return LanguageManager.GetValue("Tutorial.Release"); } }
        public static string BasicsAnimation { get { return LanguageManager.GetValue("Tutorial.BasicsAnimation"); } }
        public static string Skip { get { return LanguageManager.GetValue("Tutorial.Skip"); } }
        public static string Next { get { return LanguageManager.GetValue("Tutorial.Next"); } }
        public static string Play { get { return LanguageManager.GetValue("Tutorial.Play"); } }
        public static string Character { get { return LanguageManager.GetValue("Tutorial.Character"); } }
        public static string Waypoint { get { return LanguageManager.GetValue("Tutorial.Waypoint"); } }
        public static string WarmPoint { get { return LanguageManager.GetValue("Tutorial.WarmPoint"); } }
        public static string ColdPoint { get { return LanguageManager.GetValue("Tutorial.ColdPoint"); } }
        public static string HealthWord { get { return LanguageManager.GetValue("Tutorial.HealthWord"); } }
        public static string Bad { get { return LanguageManager.GetValue("Tutorial.Bad"); } }
        public static string Perfect { get { return LanguageManager.GetValue("Tutorial.Perfect"); } }
        public static string ReviveBalloon { get { return LanguageManager.GetValue("Tutorial.ReviveBalloon"); } }

        /// <summary>
        /// Basic and Task tutorials are paged: TutorialType.Basic with pageIndex 2 gives the key
        /// "Tutorial.Basic2". Every other type uses a single key made of "Tutorial." and the enum
        /// name, and pageIndex is ignored.
        /// </summary>
        public static string GetDetail(TutorialType type, int pageIndex)
        {
            if (type == TutorialType.Basic || type == TutorialType.Task)
            {
                return LanguageManager.GetValue(string.Format("Tutorial.{0}{1}", type, pageIndex));
            }

            return LanguageManager.GetValue("Tutorial." + type.ToString());
        }
    }
   
    /// <summary>
    /// This nested class hides the outer Task type inside Locale, which is why the parameter below
    /// is written as global::Task.
    /// </summary>
    public static class Task
    {
        /// <summary>
        /// The localized string is a format template whose {0} receives the count formatted by
        /// UI.GetFormattedScore. A task of type CollectCombo looks up "Task.CollectCombo".
        /// </summary>
        public static string Get(global::Task task)
        {
            return string.Format(LanguageManager.GetValue("Task." + task.Type.ToString()), UI.GetFormattedScore(task.Count));
        }
    }
}
