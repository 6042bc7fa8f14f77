/*
 * Lists the sort kinds, each a lowercase name such as date or plays.
 */
using System.Windows;
using Valraria.Model;
using Ensemble.Xbox.Support;

namespace Valraria.Server
{
    public enum ValrariaSortKind {date, alphabetical, plays, likes, comments, duration, relevant, videos, followers, preset}
}
