/*
 * Flat model of one requirement tree node: ids, child count, internal and display paths, name,
 * type and version. ToString puts ParentId first, for example 3::7<<2>>::Name::Path::Type, and
 * leaves out InternalPath and Ver.
 */
using Newtonsoft.Json;
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ReqTreeItem: IReqTreeItem, IDataModel
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public int ChildCount { get; set; }

        public string InternalPath { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string Type { get; set; }

        public int Ver { get; set; }

        public override string ToString()
        {
            return $"{ParentId}::{Id}<<{ChildCount}>>::{Name}::{Path}::{Type}";
        }
    }
}
