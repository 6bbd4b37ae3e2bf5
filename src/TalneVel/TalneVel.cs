/*
 * Declares a delegate type for callbacks that receive a single boolean success flag.
 */
using UnityEngine;

namespace TalneVel
{
    public delegate void LeadCreatedCallback(bool success);
}
