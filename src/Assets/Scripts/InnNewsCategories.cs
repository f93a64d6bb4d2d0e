namespace DralaRo
{
    // InnArticle.category は InnNews.Categories の添字、picture は StudyUiIcon の記号番号。
    public static class NationalCategory { public const int Economy = 1, Local = 2; }
    public static class InnCategory { public const int Town = 2; }
    public static class InnPicture { public const int Fantasy = 4; }
}
