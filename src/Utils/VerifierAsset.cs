using System.IO.Compression;
using UnityEngine;

namespace SolveTo.Utils
{
}
