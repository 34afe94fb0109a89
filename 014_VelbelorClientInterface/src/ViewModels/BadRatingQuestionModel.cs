/*
 * Builds a tree of view-model nodes from a survey question hierarchy by recursively wrapping each
 * filtered child question. Siblings are numbered from 1, and every node gets a command that hands
 * the node itself to one select callback shared by the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Foundation.Annotations;
using Foundation.ServiceDiscovery.Configuration.Survey;
using Prism.Commands;

namespace Velbelor.Client.Interface.ViewModels
{
    public class BadRatingQuestionModel
    {
        readonly string _code;
        readonly QuestionType _type;
        readonly string _title;
        readonly IList<BadRatingQuestionModel> _childrens;
        readonly BadRatingQuestionModel _parent;
        readonly ICommand _selectCommand;

        int _index;

        public BadRatingQuestionModel(Question question, BadRatingQuestionModel parent, Action<BadRatingQuestionModel> selectAction)
        {
            Check.NotNull(question, nameof(question));

            _parent = parent;
            _code = question.Code;
            _type = question.Type;
            _title = question.Message;
            // Each child gets this node as its parent and the same select callback, so the tree is
            // built top-down in one pass.
            _childrens = FilterChildren(question.Children).Select(x => new BadRatingQuestionModel(x, this, selectAction)).ToList();

            // Numbers the kept children from 1; three children get 1, 2 and 3.
            for (int i = 1; i < Children.Count + 1; i++)
            {
                Children[i - 1].Index = i;
            }

            _selectCommand = new DelegateCommand(() => selectAction(this));
        }

        public string Code => _code;
        public QuestionType Type => _type;

        public string Title => _title;
        public IList<BadRatingQuestionModel> Children => _childrens;
        public BadRatingQuestionModel Parent => _parent;
        public ICommand SelectCommand => _selectCommand;

        public int Index
        {
            get => _index;
            private set => _index = value;
        }

        static IEnumerable<Question> FilterChildren(IReadOnlyCollection<Question> source)
        {
            // Drops Rate questions only when there is more than one child, so [Rate, Text] becomes
            // [Text], while a lone [Rate] stays.
            return source.Any(x => x.Type == QuestionType.Rate) && source.Count > 1 ? source.Where(x => x.Type != QuestionType.Rate) : source;
        }
    }
}
