/*
 * Maps each of the three example-project choices to its resource key. Any other value, such as an
 * integer cast to the enum, throws a plain Exception.
 */
using System;
using Connector.Enums;
using NextDesignerConnector.Interfaces;

namespace NextDesignerConnector.Factories;

public static class ExampleProjectInputFactory
{
    public static ResourceTypeEnum GetResourceKey(ExampleProjectEnum exampleProject)
    {
        switch (exampleProject)
        {
            case ExampleProjectEnum.Example1:
                return ResourceTypeEnum.KeyExampleProject1;

            case ExampleProjectEnum.Example2:
                return ResourceTypeEnum.KeyExampleProject2;

            case ExampleProjectEnum.Example3:
                return ResourceTypeEnum.KeyExampleProject3;

            default:
                throw new Exception("Unknow Preset");
        }
    }
}
