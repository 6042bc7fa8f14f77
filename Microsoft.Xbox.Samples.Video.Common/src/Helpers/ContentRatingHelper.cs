/*
 * Turns a numeric rating system type, rating system and rating level into a display string such as
 * "PG13" or "TV-14". The main method handles one special level, then matches levels only within
 * the MPAA system, and the type picks which level table applies. The two wrappers fix the type to
 * TV or movie and pass the other arguments through. Any combination it does not recognise gives an
 * empty string.
 */
using Microsoft.Xbox.Samples.Video.Common.Resources;

namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    /// <summary>
    /// This helper class is used mainly because different service may return same rating value for
    /// TV or movie... e.g., PG is used in TV ratings, as well as movie ratings
    /// </summary>
    public class ContentRatingHelper
    {
        //
        // Rating system defined in xboxruntimeapi.idl
        // ContentRatingSystemType_Movie = 1
        // ContentRatingSystemType_Television = 2
        //
        public static string GetSematicRatingValue(int ratingSystemType, int ratingSystem, int ratingLevel)
        {
            // The TV and movie level numbers overlap: 4 is TV-Y7FV for TV but PG13 for movies, and
            // 6 is TV-G for TV but R for movies. The type argument is what tells them apart.
            const int ContentRatingLevel_TV_Y = 0;
            const int ContentRatingLevel_TV_Y7 = 2;
            const int ContentRatingLevel_TV_Y7FV = 4;
            const int ContentRatingLevel_TV_G = 6;
            const int ContentRatingLevel_TV_PG = 8;
            const int ContentRatingLevel_TV_14 = 10;
            const int ContentRatingLevel_TV_MA = 12;
            const int ContentRatingLevel_Movie_G = 1;
            const int ContentRatingLevel_Movie_PG = 3;
            const int ContentRatingLevel_Movie_PG13 = 4;
            const int ContentRatingLevel_Movie_R = 6;
            const int ContentRatingLevel_Movie_NC17 = 7;

            // Rating level 255 means everything is allowed
            if (255 == ratingLevel)
            {
                return Localization.GetByLocalizationKey("FamilySettingsAllAllowed");
            }

            const int RatingSystem_MPAA = 0;

            // Only rating system 0 is mapped. Any other system falls through to the empty string
            // unless the level is 255.
            if (RatingSystem_MPAA == ratingSystem)
            {
                const int ContentRatingSystemType_TV = 2;

                // we're interested in TV rating
                if (ContentRatingSystemType_TV == ratingSystemType)
                {
                    // Levels that are missing from the TV table, such as 1 or 3, match no branch
                    // and fall through to the empty string.
                    if (ratingLevel == ContentRatingLevel_TV_Y)
                    {
                        return "TV-Y";
                    }
                    else if (ratingLevel == ContentRatingLevel_TV_Y7)
                    {
                        return "TV-Y7";
                    }
                    else if (ratingLevel == ContentRatingLevel_TV_Y7FV)
                    {
                        return "TV-Y7FV";
                    }
                    else if (ratingLevel == ContentRatingLevel_TV_G)
                    {
                        return "TV-G";
                    }
                    else if (ratingLevel == ContentRatingLevel_TV_PG)
                    {
                        return "TV-PG";
                    }
                    else if (ratingLevel == ContentRatingLevel_TV_14)
                    {
                        return "TV-14";
                    }
                    else if (ratingLevel == ContentRatingLevel_TV_MA)
                    {
                        // Level 12 is shown as "TV-MATURE", not "TV-MA".
                        return "TV-MATURE";
                    }
                }
                else
                {
                    const int ContentRatingSystemType_Movie = 1;

                    // we're interested in Movie rating
                    if (ContentRatingSystemType_Movie == ratingSystemType)
                    {
                        if (ratingLevel == ContentRatingLevel_Movie_G)
                        {
                            return "G";
                        }
                        else if (ratingLevel == ContentRatingLevel_Movie_PG)
                        {
                            return "PG";
                        }
                        else if (ratingLevel == ContentRatingLevel_Movie_PG13)
                        {
                            return "PG13";
                        }
                        else if (ratingLevel == ContentRatingLevel_Movie_R)
                        {
                            return "R";
                        }
                        else if (ratingLevel == ContentRatingLevel_Movie_NC17)
                        {
                            return "NC17";
                        }
                    }
                }
            }

            // Callers get an empty string, not null, when nothing matched, so they can test it
            // with string.IsNullOrEmpty or a length check.
            return string.Empty;
        }

        public static string GetTvSematicRatingValue(int ratingSystem, int ratingLevel)
        {
            const int ContentRatingSystemType_TV = 2;
            // Calling GetTvSematicRatingValue(0, 8) is the same as GetSematicRatingValue(2, 0, 8)
            // and returns "TV-PG".
            return ContentRatingHelper.GetSematicRatingValue(ContentRatingSystemType_TV, ratingSystem, ratingLevel);
        }

        public static string GetMovieSematicRatingValue(int ratingSystem, int ratingLevel)
        {
            const int ContentRatingSystemType_Movie = 1;
            return ContentRatingHelper.GetSematicRatingValue(ContentRatingSystemType_Movie, ratingSystem, ratingLevel);
        }
    }
}
