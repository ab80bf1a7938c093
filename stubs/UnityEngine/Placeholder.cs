// Engine stand-in (Unity is absent): see README. This file is replaced as the stand-in grows.
namespace UnityEngine { }
