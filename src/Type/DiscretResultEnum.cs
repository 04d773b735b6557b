/*
 * Five ordered levels; the service averages their integer values from MM=0 to PP=4.
 */
using UnityEngine;
using System;
using Ownion;
using Ownion.Service;
using Ownion.Model;
using Ownion.Type;
using ZalriRo.Model;

namespace ZalriRo.Type
{
    public enum DiscretResultEnum { MM, M, E, P, PP };
}
