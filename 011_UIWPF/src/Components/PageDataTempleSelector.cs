/*
 * Resolves a view for each page view model through IViewModelToViewMapper and wraps that view type
 * in a template. Null items and view models without a mapped view get an empty DataTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UI_WPF.Interfaces;

namespace UI_WPF.Components;

public class PageDataTempleSelector : DataTemplateSelector
{
    private readonly IViewModelToViewMapper _viewModelToViewMapper;

    public PageDataTempleSelector(IViewModelToViewMapper viewModelToViewMapper)
    {
        _viewModelToViewMapper = viewModelToViewMapper;
    }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is null) return new DataTemplate();


        var viewType = _viewModelToViewMapper.GetViewTypeForViewModel(item.GetType());
        if (viewType != null) return LoadViewAsTemplate(viewType);

        return new DataTemplate();
    }

    private DataTemplate LoadViewAsTemplate(Type viewType)
    {
        var template = new DataTemplate();

        // The factory makes WPF build a fresh instance of the view type each time the template is
        // applied, rather than sharing one view object.
        var viewFactory = new FrameworkElementFactory(viewType);
        template.VisualTree = viewFactory;

        return template;
    }
}
